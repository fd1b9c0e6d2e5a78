/*
 * Holds one MQTT topic filter, stored under the "pattern" key.
 */
using System.Collections.Generic;
using PrirerenStdDatabase.Attributes;
using PrirerenStdDatabase.Enums;

namespace BeldeFen.Model
{
    public class TopicPattern
    {
        [IdbProperty("pattern", SerializationTarget.Both)]
        public string Pattern { get; set; }

        /// <summary>
        /// Returns a new list on each read; "#" matches every MQTT topic.
        /// </summary>
        public static List<TopicPattern> WildCard
        {
            get
            {
                return new List<TopicPattern>()
                {
                    new TopicPattern(){Pattern = "#"}
                };
            }
        }
    }
}
