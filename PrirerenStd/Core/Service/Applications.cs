namespace PrirerenStd.Service.Applications
{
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
}

namespace PrirerenStd.Service.Rbac.Interfaces
{
    public interface IRbacUser
    {
        string Id { get; }
    }
}
