namespace PrirerenStd.Service.Applications
{
    using System;
    using System.Collections.Concurrent;

    using PrirerenStd.Service.Rbac;
    using PrirerenStd.Service.Rbac.Model;

    public enum AccessMode
    {
        Private,

        User,

        Debug,
    }

    public class Application
    {
        public Application(string id, string name, AccessMode accessMode)
        {
            this.Id = id;
            this.Name = name;
            this.AccessMode = accessMode;
        }

        public string Id { get; }

        public string Name { get; }

        public AccessMode AccessMode { get; }
    }

    /// <summary>
    /// Where users reach an application: its address, theme and contact e-mail.
    /// </summary>
    public class ApplicationEndpoint
    {
        public ApplicationEndpoint(string id, string name, string theme, string email, string url, Application application)
        {
            this.Id = id;
            this.Name = name;
            this.Theme = theme;
            this.Email = email;
            this.Url = url;
            this.Application = application;
        }

        public string Id { get; }

        public string Name { get; }

        public string Theme { get; }

        public string Email { get; }

        public string Url { get; }

        public Application Application { get; }
    }

    /// <summary>
    /// An application whose users sign in within a credential scope; AccessFeature, when set, is the feature a
    /// user needs to reach it.
    /// </summary>
    public class ApplicationAuthenticated : Application
    {
        public ApplicationAuthenticated(string id, string name, CredentialScope credentialScope, AccessMode accessMode, RbacFeature? accessFeature = null)
            : base(id, name, accessMode)
        {
            this.CredentialScope = credentialScope;
            this.AccessFeature = accessFeature;
        }

        public CredentialScope CredentialScope { get; }

        public RbacFeature? AccessFeature { get; }
    }

    /// <summary>
    /// The applications and endpoints of the running program, by id. An application's credential scope must be
    /// registered before it, and an endpoint's application before the endpoint; registering an id again replaces it.
    /// </summary>
    public class ApplicationContext
    {
        public static ApplicationContext Instance { get; } = new ApplicationContext();

        private readonly ConcurrentDictionary<string, Application> _applications = new ConcurrentDictionary<string, Application>();

        private readonly ConcurrentDictionary<string, ApplicationEndpoint> _endpoints = new ConcurrentDictionary<string, ApplicationEndpoint>();

        public void AddApplication(Application application)
        {
            if (application is ApplicationAuthenticated authenticated && RbacContext.Instance.GetCredentialScope(authenticated.CredentialScope.Id) == null)
                throw new InvalidOperationException($"Credential scope {authenticated.CredentialScope.Id} of application {application.Id} is not registered");
            this._applications[application.Id] = application;
        }

        public void AddApplicationEndpoint(ApplicationEndpoint endpoint)
        {
            if (this.GetApplication(endpoint.Application.Id) == null)
                throw new InvalidOperationException($"Application {endpoint.Application.Id} of endpoint {endpoint.Id} is not registered");
            this._endpoints[endpoint.Id] = endpoint;
        }

        /// <summary>
        /// The application with this id; null when none is registered.
        /// </summary>
        public Application? GetApplication(string id) => this._applications.GetValueOrDefault(id);

        /// <summary>
        /// The endpoint with this id; null when none is registered.
        /// </summary>
        public ApplicationEndpoint? GetApplicationEndpoint(string id) => this._endpoints.GetValueOrDefault(id);
    }
}

namespace PrirerenStd.Service.Rbac.Interfaces
{
    public interface IRbacUser
    {
        string Id { get; }
    }
}
