/*
 * Stores MQTT client credentials and their topic access rules as VerneMqRbacEntity records through
 * a database context, one record per client id. Each public method opens its own short-lived
 * context from the factory and disposes it on return, and the class keeps no fields, so no state
 * carries between calls. Adding checks for existing client ids first and throws on a conflict,
 * while removing and updating simply return when the client is absent. Passwords are stored only
 * as BCrypt hashes.
 */
using PrirerenStd.SystemExt;
using PrirerenStd.SystemExt.Utils;
using PrirerenStdDatabase.Context;
using BeldeFen.Controller;
using BeldeFen.Model;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;

namespace BeldeFen.VerneMq
{
    public class VerneMqRbacController : IMqttRbacController, IMqttRbacControllerUt
    {
        public void AddCredential(MqttCredentialRules credentials)
        {
            using var context = IdbContextFactory.Implementation.MakeContext();

            // Throws rather than overwriting when the client id is already stored.
            if (HasCredential(credentials.Client))
            {
                throw new Exception($"Credential already exist for client {credentials.Client}");
            }

            context.Insert(MakeRbacEntity(credentials));
        }

        public void AddCredentials(IEnumerable<MqttCredentialRules> credentials
            , IProgress<ExecutionProgress>? progress = null
            , CancellationToken cancellationToken = default)
        {
            using var context = IdbContextFactory.Implementation.MakeContext();

            var clientIds = credentials.Select(v => v.Client);
            // Rejects the whole set before inserting anything if any client id already exists, and
            // the message lists every conflicting id.
            if (context.QueryCollection<VerneMqRbacEntity>().Any(v => clientIds.Contains(v.ClientId)))
            {
                var conflictedCredentials = context.QueryCollection<VerneMqRbacEntity>().Where(v => clientIds.Contains(v.ClientId)).ToList();
                throw new Exception($"Credential already exist for clients {string.Join(", ", conflictedCredentials.Select(v => v.ClientId))}");
            }

            // Splits the input into groups of 100; for example, 250 credentials give 3 batches of
            // 100, 100 and 50.
            var batches = credentials.Batch(100).ToList();
            progress?.Report($"Insertions will be done in {batches.Count} steps");

            int steps = 0;
            var percent = new PercentHelper(0, 100, batches.Count);
            foreach (var batch in batches)
            {
                // Cancellation is checked only between batches, so batches already inserted stay
                // stored and no exception is thrown.
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                context.InsertAll(batch.Select(MakeRbacEntity));
                // The percent comes from the number of finished batches out of batches.Count.
                progress?.Report(new ExecutionProgress() 
                { 
                    Message= $"Insert {batch.Count()} credentials",
                    Percent = percent.GetValue(++steps)
                });
            }
        }

        /// <summary>
        /// Reuses the client id as the user name and leaves the mount point empty; only a freshly
        /// salted BCrypt hash of the password reaches the entity.
        /// </summary>
        private VerneMqRbacEntity MakeRbacEntity(MqttCredentialRules credential)
        {
            return new VerneMqRbacEntity()
            {
                ClientId = credential.Client,
                UserName = credential.Client,
                MountPoint = String.Empty,
                PassHash = BCrypt.Net.BCrypt.HashPassword(credential.Password),
                PublishTopics = credential.PublishTopics,
                SubscribeTopics = credential.SubscribeTopics
            };
        }

        public bool HasCredential(string client)
        {
            using var context = IdbContextFactory.Implementation.MakeContext();
            return context.QueryCollection<VerneMqRbacEntity>().Any(v => v.ClientId == client);
        }

        public bool HasCredential(MqttCredentialRules credential)
        {
            return HasCredential(credential.Client);
        }

        public void UpdateRules(string client, List<TopicPattern> publish, List<TopicPattern> subscribe)
        {
            using var context = IdbContextFactory.Implementation.MakeContext();
            // Only the first record matching the client is updated, and an unknown client is
            // ignored without error.
            var entity = context.QueryCollection<VerneMqRbacEntity>().FirstOrDefault(v => v.ClientId == client);
            if (entity == null)
            {
                return;
            }

            entity.PublishTopics = publish;
            entity.SubscribeTopics = subscribe;
            // Writes only the two rule columns, leaving the hash and the other fields unchanged.
            context.Update(entity, new List<string> { nameof(VerneMqRbacEntity.PublishTopics), nameof(VerneMqRbacEntity.SubscribeTopics) });
        }

        public void ClearCredentials()
        {
            using var context = IdbContextFactory.Implementation.MakeContext();
            // Drops the whole VerneMqRbacEntity collection, discarding every client's credentials
            // at once.
            context.DropCollection<VerneMqRbacEntity>();
        }

        public void RemoveCredential(MqttCredentialRules credential)
        {
            RemoveCredential(credential.Client);
        }

        public void RemoveCredential(string client)
        {
            // Absent clients return early, so removing the same client twice causes no error.
            if(!HasCredential(client))
            {
                return;
            }

            using var context = IdbContextFactory.Implementation.MakeContext();
            context.RemoveOne<VerneMqRbacEntity>(v => v.ClientId == client);
        }
    }
}
