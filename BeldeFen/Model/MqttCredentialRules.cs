/*
 * Adds publish and subscribe topic patterns to the base MQTT credentials.
 */
using System.Collections.Generic;
using GarteNia.Model;

namespace BeldeFen.Model
{
    public class MqttCredentialRules : MqttCredentials
    {
        public List<TopicPattern> PublishTopics { get; set; }
        public List<TopicPattern> SubscribeTopics { get; set; }
    }
}
