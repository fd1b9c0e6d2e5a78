namespace PrirerenStdDatabase.Database
{
    using PrirerenStd.Mapping;
    using PrirerenStd.Service.Rbac.Model;
    using PrirerenStdDatabase.Mapping;
    using PrirerenStdDatabase.Service.Rbac.Models;

    /// <summary>
    /// A program's database setup, run by the initializer once the database implementation is set:
    /// MapExtendedEnum, then Map, then MapSyncEntities.
    /// </summary>
    public abstract class DatabaseFactoryBase
    {
        /// <summary>
        /// Maps the extended enums stored in entities; the base maps RbacFeature, whose values roles hold.
        /// </summary>
        public virtual void MapExtendedEnum()
        {
            ExtendedEnumMapper.Instance.MapExtendedEnum<RbacFeature>();
        }

        /// <summary>
        /// Maps the program's entities to their collections, and writes the data it starts with.
        /// </summary>
        public abstract void Map();

        /// <summary>
        /// Maps the entities kept in step with another database.
        /// </summary>
        public abstract void MapSyncEntities();

        /// <summary>
        /// Maps the framework's stored models other than the RBAC entities to the scope; this framework stores
        /// none, so nothing is mapped.
        /// </summary>
        protected void MapIngeliStdModels(IdbScope scope)
        {
        }

        /// <summary>
        /// Maps the RBAC entities, roles and user accounts, to the scope.
        /// </summary>
        protected void UseMapRbacEntities(IdbScope scope)
        {
            IdbMapper.Instance.MapEntity(typeof(Role), nameof(Role), scope);
            IdbMapper.Instance.MapEntity(typeof(User), nameof(User), scope);
        }
    }
}

namespace PrirerenStdDatabase.Service.Rbac.Models
{
    using System.Collections.Generic;

    using PrirerenStd.Service.Rbac.Interfaces;
    using PrirerenStd.Service.Rbac.Model;
    using PrirerenStdDatabase.Attributes;
    using PrirerenStdDatabase.Entity;

    /// <summary>
    /// A user account of a credential scope, known by its e-mail; a super admin has every feature.
    /// </summary>
    public class User : IdbEntity, IRbacUser
    {
        [IdbProperty("e")]
        public string Email { get; set; }

        [IdbProperty("cs")]
        public string CredentialScopeId { get; set; }

        [IdbProperty("sa")]
        public bool IsSuperAdmin { get; set; }
    }

    /// <summary>
    /// A named set of features granted within a credential scope; GroupName gathers the roles of one program.
    /// </summary>
    public class Role : IdbEntity
    {
        [IdbProperty("n")]
        public string Name { get; set; }

        [IdbProperty("g")]
        public string GroupName { get; set; }

        [IdbProperty("cs")]
        public string CredentialScopeId { get; set; }

        [IdbProperty("f")]
        public List<RbacFeature> Features { get; set; } = new List<RbacFeature>();
    }
}

namespace PrirerenStdDatabase.Service.Rbac
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;

    using PrirerenStd.Service.Rbac.Model;
    using PrirerenStd.SystemExt.Utils;
    using PrirerenStdDatabase.Context;
    using PrirerenStdDatabase.Service.Rbac.Models;

    /// <summary>
    /// Writes the roles and super admins a program starts with, and keeps the text type of each feature type.
    /// Roles and users must be mapped first.
    /// </summary>
    public class FeatureInitializer
    {
        public static FeatureInitializer Instance { get; } = new FeatureInitializer();

        private readonly ConcurrentDictionary<Type, Type> _textualTypes = new ConcurrentDictionary<Type, Type>();

        /// <summary>
        /// The feature types registered, each with the text type that names its values.
        /// </summary>
        public IReadOnlyDictionary<Type, Type> TextualTypes => this._textualTypes;

        /// <summary>
        /// Registers a feature type with its text type, whose keys are "&lt;feature type&gt;_&lt;value&gt;".
        /// </summary>
        public void AddFeature(Type feature, Type textualType)
        {
            if (!typeof(RbacFeature).IsAssignableFrom(feature))
                throw new ArgumentException($"{feature.Name} is not an RbacFeature");
            this._textualTypes[feature] = textualType;
        }

        /// <summary>
        /// Stores the role of the scope with every value of the feature types, creating it or replacing its
        /// group and features.
        /// </summary>
        public void MakeAdminRole(string roleName, string roleGroupName, string credentialScopeId, List<Type> featureTypes)
        {
            List<RbacFeature> features = featureTypes.SelectMany(ExtendedEnum.GetValues).Cast<RbacFeature>().ToList();
            using var context = IdbContextFactory.Implementation.MakeContext();
            Role? role = context.QueryCollection<Role>().FirstOrDefault(r => r.Name == roleName && r.CredentialScopeId == credentialScopeId);
            if (role == null)
                context.Insert(new Role { Name = roleName, GroupName = roleGroupName, CredentialScopeId = credentialScopeId, Features = features });
            else
                context.Update(role, new Dictionary<string, object> { { nameof(Role.GroupName), roleGroupName }, { nameof(Role.Features), features } });
        }

        /// <summary>
        /// Makes the accounts of the scope with these e-mails super admins, creating those that do not exist.
        /// </summary>
        public void SetSuperAdmins<TUser>(string credentialScopeId, params string[] emails) where TUser : User, new()
        {
            using var context = IdbContextFactory.Implementation.MakeContext();
            foreach (string email in emails)
            {
                if (context.QueryCollection<User>().Any(u => u.Email == email && u.CredentialScopeId == credentialScopeId))
                    context.UpdateOne<User>(u => u.Email == email && u.CredentialScopeId == credentialScopeId, new Dictionary<string, object> { { nameof(User.IsSuperAdmin), true } });
                else
                    context.Insert(new TUser { Email = email, CredentialScopeId = credentialScopeId, IsSuperAdmin = true });
            }
        }
    }
}
