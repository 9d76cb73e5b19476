/*
 * Names each desktop file kind and tags it with an extension-style EnumMember string for
 * name-aware serializers. Values are implicit, 0–14 by position, so unknown is the default and
 * inserting a member renumbers those after it.
 */
using System.Runtime.Serialization;

namespace Models
{
    public enum DEFileType
    {
        [EnumMember(Value = ".xyz")] unknown,
        [EnumMember(Value = ".folder")] folder,
        [EnumMember(Value = ".npg")] npg,
        [EnumMember(Value = ".stp")] stp,
        [EnumMember(Value = ".img")] img,
        [EnumMember(Value = ".skt")] skt,
        [EnumMember(Value = ".res")] res,
        [EnumMember(Value = ".cmp")] cmp,
        [EnumMember(Value = ".err")] corrupted,
        [EnumMember(Value = ".exe")] installer,
        [EnumMember(Value = ".browser")] browser,
        [EnumMember(Value = ".waste")] wastebin,
        [EnumMember(Value = ".short")] shortcut,
        [EnumMember(Value = ".mall")] mall,
        [EnumMember(Value = ".nsh")] nosShell
    }
}
