namespace PrirerenStd.Service.Rbac
{
    using System.Collections.Concurrent;

    /// <summary>
    /// The group of accounts that users of some applications sign in with; AllowPublicRegister says whether people
    /// may register themselves in it.
    /// </summary>
    public class CredentialScope
    {
        public CredentialScope(string id, string name, bool allowPublicRegister = false)
        {
            this.Id = id;
            this.Name = name;
            this.AllowPublicRegister = allowPublicRegister;
        }

        public string Id { get; }

        public string Name { get; }

        public bool AllowPublicRegister { get; }
    }

    /// <summary>
    /// The credential scopes of the running program, by id; registering an id again replaces it.
    /// </summary>
    public class RbacContext
    {
        public static RbacContext Instance { get; } = new RbacContext();

        private readonly ConcurrentDictionary<string, CredentialScope> _credentialScopes = new ConcurrentDictionary<string, CredentialScope>();

        public void AddCredentialScope(CredentialScope credentialScope)
        {
            this._credentialScopes[credentialScope.Id] = credentialScope;
        }

        /// <summary>
        /// The scope with this id; null when none is registered.
        /// </summary>
        public CredentialScope? GetCredentialScope(string id) => this._credentialScopes.GetValueOrDefault(id);
    }
}

namespace PrirerenStd.Service.Rbac.Model
{
    using PrirerenStd.SystemExt.Utils;

    /// <summary>
    /// A permission, as an extended enum: each feature type of a program derives from it, and roles hold its values.
    /// </summary>
    public abstract class RbacFeature : ExtendedEnum
    {
        protected RbacFeature(string name, int value) : base(name, value)
        {
        }
    }

    /// <summary>
    /// The framework's own feature type, with its texts in IngeliStdText.
    /// </summary>
    public class BaseFeature : RbacFeature
    {
        protected BaseFeature(string name, int value) : base(name, value)
        {
        }
    }

    /// <summary>
    /// Registers a program's credential scopes, applications and endpoints, in that order.
    /// </summary>
    public interface IApplicationFactory
    {
        void InitializeApplicationContext();
    }
}

namespace PrirerenStd.Service.Theme
{
    using PrirerenStd.SystemExt.Utils;

    /// <summary>
    /// The base of the extended enums that name the themes of applications.
    /// </summary>
    public abstract class ThemeBase : ExtendedEnum
    {
        protected ThemeBase(string name, int value) : base(name, value)
        {
        }
    }
}
