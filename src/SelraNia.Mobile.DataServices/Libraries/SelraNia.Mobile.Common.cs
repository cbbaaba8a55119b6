/*
 * Holds a principal's mobile dashboard settings. Each of the three groupings exists both as an
 * object and as a JSON string. Serialize copies the objects into the strings and Deserialize
 * rebuilds the objects from the strings, so callers run one or the other depending on which form
 * is current.
 */
using System.Collections;
using Newtonsoft.Json;

namespace SelraNia.Mobile.Common.Entities
{
    public class MobileSettingsItem
    {
        public long PrincipalID { get; set; }
        public string RightGroupingJSON { get; set; }
        public string CenterGroupingJSON { get; set; }
        public string LeftGroupingJSON { get; set; }
        public object RightGrouping { get; set; }
        public object CenterGrouping { get; set; }
        public object LeftGrouping { get; set; }
        public Hashtable Config { get; set; }

        public void Serialize()
        {
            RightGroupingJSON = JsonConvert.SerializeObject(RightGrouping);
            CenterGroupingJSON = JsonConvert.SerializeObject(CenterGrouping);
            LeftGroupingJSON = JsonConvert.SerializeObject(LeftGrouping);
        }

        public void Deserialize()
        {
            // A null string becomes the JSON literal "null", so a missing grouping deserializes to
            // a null object instead of a null argument going to the deserializer.
            RightGrouping = JsonConvert.DeserializeObject(RightGroupingJSON ?? "null");
            CenterGrouping = JsonConvert.DeserializeObject(CenterGroupingJSON ?? "null");
            LeftGrouping = JsonConvert.DeserializeObject(LeftGroupingJSON ?? "null");
        }
    }
}
