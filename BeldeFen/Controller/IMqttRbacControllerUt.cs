/*
 * Exposes an operation that wipes all stored credentials, visible only inside this assembly.
 */
namespace BeldeFen.Controller
{
    internal interface IMqttRbacControllerUt
    {
        void ClearCredentials();
    }
}
