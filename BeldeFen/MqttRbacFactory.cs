/*
 * Keeps a single lazily created factory instance that holds whichever controller was last passed
 * to SetController.
 */
using BeldeFen.Controller;

namespace BeldeFen;

public class MqttRbacFactory
{
    /// <summary>
    /// Stays null until SetController runs; later calls replace it.
    /// </summary>
    public IMqttRbacController? Controller { get; private set; }

    private static Lazy<MqttRbacFactory> _instance = new Lazy<MqttRbacFactory>(() => {
        return new MqttRbacFactory();
    });

    public static MqttRbacFactory Instance {
        get {
            return _instance.Value;
        }
    }

    public void SetController(IMqttRbacController controller)
    {
        Controller = controller;
    }
}
