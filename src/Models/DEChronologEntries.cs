/*
 * Holds a list of Chronolog entries along with a sorting mode string.
 */
using System.Collections.Generic;

namespace Models
{
    public class DEChronologEntries
    {
        public List<DEChronologEntry> fileList;
        public string sortingMode;
    }
}
