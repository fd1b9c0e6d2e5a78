/*
 * Holds an optional client name and password, both nullable and settable.
 */
namespace GarteNia.Model
{
    public class MqttCredentials
    {
        public string? Client { get; set; }
        public string? Password { get; set; }
    }
}
