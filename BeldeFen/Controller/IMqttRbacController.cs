/*
 * Declares operations to add, check, update and remove per-client MQTT credentials together with
 * their publish and subscribe topic rules.
 */
using System.Collections.Generic;
using BeldeFen.Model;

namespace BeldeFen.Controller
{
    public interface IMqttRbacController
    {
        void AddCredential(MqttCredentialRules credentials);

        bool HasCredential(string client);

        bool HasCredential(MqttCredentialRules credential);

        void UpdateRules(string client, List<TopicPattern> publish, List<TopicPattern> subscribe);

        void RemoveCredential(MqttCredentialRules credential);

        void RemoveCredential(string client);
    }
}
