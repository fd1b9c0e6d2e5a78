namespace IngeliAdvancedMicroService.Factories
{
    /// <summary>
    /// The micro-service flows a program hands to the initializer; these programs define none of their own.
    /// </summary>
    public class IamFlowFactory
    {
    }
}

namespace CloudEngine.Init
{
    using PrirerenStd.Service.Rbac.Model;

    /// <summary>
    /// The supervisor's application factory, run before a program's own. The supervisor's applications are not
    /// part of these programs, so it registers none here.
    /// </summary>
    public class SupervisorApplicationFactory : IApplicationFactory
    {
        public void InitializeApplicationContext()
        {
        }
    }
}
