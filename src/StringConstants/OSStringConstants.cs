/*
 * Maps each roomie to the localisation key of its display name, under a nested NextRooms group.
 */
using System.Collections.Generic;
using Program.NextRooms.Roomies;

namespace StringConstants
{
    public static class OSStringConstants
    {
        /// <summary>
        /// A roomie missing from the map makes an indexer lookup throw KeyNotFoundException;
        /// TryGetValue avoids this.
        /// </summary>
        public static class NextRooms
        {
            /// <summary> NextRooms loc keys of the roomies' names. </summary>
            public static readonly Dictionary<DERoomie, string> RoomieNameLocKeys = new Dictionary<DERoomie, string>
            {
                { DERoomie.CJ, "RoomieName_CJ" },
                { DERoomie.DJSwab, "RoomieName_DJSwab" },
                { DERoomie.Kamarena, "RoomieName_Kamarena" },
                { DERoomie.Hazel, "RoomieName_Hazel" },
                { DERoomie.Max, "RoomieName_Max" },
                { DERoomie.Yuggoth, "RoomieName_Yuggoth" },
                { DERoomie.Strgrm, "RoomieName_Strgrm" },
                { DERoomie.Femur, "RoomieName_Femur" },
                { DERoomie.Nicole, "RoomieName_Nicole" },
                { DERoomie.ThisButNotLore, "RoomieName_ThisButNotLore" },
            };
        }
    }
}
