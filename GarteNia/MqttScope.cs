/*
 * Connection settings: server URL, port, transport kind and an optional certificate path.
 */
using GarteNia.Enums;

namespace GarteNia
{
    public class MqttScope
    {
        public String ServerUrl { get; set; }
        public int Port { get; set; }
        public ConnectionType ConnectionType { get; set; }
		public string? CertificatePath { get; set; }
	}
}
