/*
 * Pairs a persistence repository and key with an arbitrary JSON value.
 */
using Newtonsoft.Json.Linq;

namespace Models
{
    public class DEChronologTriggerCondition
    {
        public string persistenceRepository;
        public string persistenceKey;
        public JToken value;
    }
}
