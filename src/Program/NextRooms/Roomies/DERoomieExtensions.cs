/*
 * Maps roomie enum values to the fixed display names shown for them and back again; the two
 * switches must list the same names so that a round trip returns the original value.
 */
using Models.NextRooms;

namespace Program.NextRooms.Roomies
{
    public static class DERoomieExtensions
    {
        /// <summary>
        /// None yields an empty name, and any value not listed falls back to its enum identifier,
        /// which the reverse lookup does not recognise.
        /// </summary>
        public static string GetDisplayName(this DERoomie roomie)
        {
            switch (roomie)
            {
                case DERoomie.CJ:
                    return "CJ";
                case DERoomie.DJSwab:
                    return "DJ Swab";
                case DERoomie.Kamarena:
                    return "K4M4R3N4";
                case DERoomie.Hazel:
                    return "Hazel";
                case DERoomie.Max:
                    return "THE_MAX";
                case DERoomie.Yuggoth:
                    return "Yuggoth";
                case DERoomie.Strgrm:
                    return "Strgrm";
                case DERoomie.Femur:
                    return "femur";
                case DERoomie.None:
                    return string.Empty;
                default:
                    return roomie.ToString();
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so for example "DJ Swab" gives DJSwab, while "dj
        /// swab", a null input or any unknown name gives None.
        /// </summary>
        public static DERoomie GetRoomieFromDisplayName(string roomieDisplayName)
        {
            switch (roomieDisplayName)
            {
                case "CJ":
                    return DERoomie.CJ;
                case "DJ Swab":
                    return DERoomie.DJSwab;
                case "K4M4R3N4":
                    return DERoomie.Kamarena;
                case "Hazel":
                    return DERoomie.Hazel;
                case "THE_MAX":
                    return DERoomie.Max;
                case "Yuggoth":
                    return DERoomie.Yuggoth;
                case "Strgrm":
                    return DERoomie.Strgrm;
                case "femur":
                    return DERoomie.Femur;
            }

            return DERoomie.None;
        }

    }
}
