/*
 * Data for one Chronolog entry: file path, content or its localization key, two dates, a
 * writing-entry flag, a login override and trigger conditions.
 */
using System.Collections.Generic;

namespace Models
{
    public class DEChronologEntry
    {
        public string filepath;
        public string content;
        public string contentLocKey;
        public string date;
        public string obtainedDate;
        public bool isWritingEntry;
        public string overrideLoginUser;
        public List<DEChronologTriggerCondition> triggerConditions;
    }
}
