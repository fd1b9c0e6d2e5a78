/*
 * Maps one client's VerneMQ access record to stored columns; each attribute names its column, and
 * the topic lists go to the publish and subscribe ACL columns.
 */
using PrirerenStdDatabase.Entity;
using PrirerenStdDatabase.Attributes;
using System.Collections.Generic;
using BeldeFen.Model;
using PrirerenStdDatabase.Enums;

namespace BeldeFen.VerneMq
{
    public class VerneMqRbacEntity : IdbEntity
    {
        public const string DefaultTableName = "vmq_acl_auth";

        [IdbProperty("mountpoint", SerializationTarget.Both)]
        public string MountPoint { get; set; }

        [IdbProperty("username", SerializationTarget.Both)]
        public string UserName { get; set; }

        /// <summary>
        /// When written by the controller, this holds a BCrypt hash, never the plain password.
        /// </summary>
        [IdbProperty("passhash", SerializationTarget.Both)]
        public string PassHash { get; set; }

        [IdbProperty("publish_acl", SerializationTarget.Both)]
        public List<TopicPattern> PublishTopics { get; set; }

        [IdbProperty("subscribe_acl", SerializationTarget.Both)]
        public List<TopicPattern> SubscribeTopics { get; set; }

        [IdbProperty("client_id", SerializationTarget.Both)]
        public string ClientId { get; set; }
    }
}
