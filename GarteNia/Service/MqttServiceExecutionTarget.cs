/*
 * Lists the execution modes that --exec selects: anonymous, persistent or clean.
 */
namespace GarteNia.Service
{
	public enum MqttServiceExecutionTarget
	{
		Anonymous,
		Persistent,
		Clean
	}
}
