/*
 * Wraps a received MQTTnet application message, copying the topic, response topic and client id
 * when it is constructed, while Message and Payload read from the wrapped message on each access.
 */
using MQTTnet;

namespace GarteNia;

public class MqttMessage
{
	private readonly MqttApplicationMessage _mqttMessage;

	public string Topic { get; }
	public string? ResponseTopic { get; }
	public string? Message => _mqttMessage.ConvertPayloadToString();
	public byte[] Payload => _mqttMessage.Payload;
	public string ClientId { get; }

	public MqttMessage(MqttApplicationMessageReceivedEventArgs args)
	{
		Topic = args.ApplicationMessage.Topic;
		ResponseTopic = args.ApplicationMessage.ResponseTopic;
		_mqttMessage = args.ApplicationMessage;
		ClientId = args.ClientId;
    }
}
