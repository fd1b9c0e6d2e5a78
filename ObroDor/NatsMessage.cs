using System;
using System.Text;
using NATS.Client;
using Newtonsoft.Json;

namespace ObroDor;

/// <summary>
/// A received message: subject, reply subject, data, and for a JetStream message its stream,
/// sequence and time. The parameterless form lets it serve as the TFlowMessage of a handler.
/// </summary>
public class NatsMessage
{
    private readonly Msg? _msg;

    public NatsMessage()
    {
    }

    public NatsMessage(MsgHandlerEventArgs e)
    {
        _msg = e.Message;
        Subject = _msg.Subject;
        Reply = _msg.Reply;
        Data = _msg.Data ?? [];
        if (_msg.IsJetStream)
        {
            Stream = _msg.MetaData.Stream;
            StreamSequence = _msg.MetaData.StreamSequence;
            Timestamp = _msg.MetaData.Timestamp;
        }
    }

    public string Subject { get; set; } = "";

    public string? Reply { get; set; }

    public byte[] Data { get; set; } = [];

    /// <summary>
    /// The data read as UTF-8 text.
    /// </summary>
    [JsonIgnore]
    public string Message => Encoding.UTF8.GetString(Data);

    public string? Stream { get; set; }

    public ulong StreamSequence { get; set; }

    public DateTime? Timestamp { get; set; }

    /// <summary>
    /// Acknowledges a JetStream message to its consumer; does nothing for a copy made without the message.
    /// </summary>
    public void Ack() => _msg?.Ack();
}
