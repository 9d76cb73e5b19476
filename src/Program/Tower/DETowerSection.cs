/*
 * Tower sections; Unknown, zero and the default, has no EnumMember string, so name-aware
 * serializers write its member name.
 */
using System.Runtime.Serialization;

namespace Program.Tower
{
    public enum DETowerSection
    {
        Unknown = 0,
        [EnumMember(Value = "towerMainMenu")]
        MainMenu = 1,
        [EnumMember(Value = "towerOutside")]
        Outside = 2,
        [EnumMember(Value = "towerF1")]
        FirstFloor = 3,
        [EnumMember(Value = "towerF2")]
        SeventhFloor = 4,
        [EnumMember(Value = "towerGuppy")]
        TowerGuppy = 5
    }
}
