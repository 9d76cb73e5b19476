/*
 * Lens filters, each tagged with a six-hex-digit EnumMember string; None, declared first, is the
 * default.
 */
using System.Runtime.Serialization;

namespace Program
{
    public enum ColorLensFilter
    {
        [EnumMember(Value = "FFFFFF")] None,
        [EnumMember(Value = "FFA0A0")] Red,
        [EnumMember(Value = "A0A4FF")] Blue,
        [EnumMember(Value = "FFFDA0")] Yellow
    }
}
