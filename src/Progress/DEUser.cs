/*
 * Users with explicit values 0–10; NotSet is zero, so unset fields read NotSet.
 */
using OS;

namespace Progress
{
    public enum DEUser
    {
        NotSet = 0,
        Halibut = 1,
        Maximus = 2,
        Admin = 3,
        ShowcaseDemoUser = 4,
        PromoUser = 5,
        GHalibut = 6,
        GMaximus = 7,
        GAdmin = 8,
        SafeMode = 9,
        Guppy = 10,
    }
}
