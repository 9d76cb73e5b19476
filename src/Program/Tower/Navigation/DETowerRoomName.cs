/*
 * Tower room names, each with an EnumMember string that name-aware serializers write instead of
 * the member name; the outside, main-menu and guppy strings equal those of the matching
 * DETowerSection members.
 */
using System.Runtime.Serialization;

namespace Program.Tower.Navigation
{
    public enum DETowerRoomName
    {
        [EnumMember(Value = "towerOutside")]
        Outside = 0,
        [EnumMember(Value = "towerF1_mainHall")]
        F1MainHall = 1,
        [EnumMember(Value = "towerF1_orb")]
        F1OrbRoom = 2,
        [EnumMember(Value = "towerF1_portrait")]
        F1PortraitRoom = 3,
        [EnumMember(Value = "towerMainMenu")]
        TowerMainMenu = 4,
        [EnumMember(Value = "towerF7_window")]
        TowerF7WindowRoom = 5,
        [EnumMember(Value = "towerGuppy")]
        TowerGuppyRoom = 6
    }
}
