namespace PrirerenStd.Models
{
    /// <summary>
    /// A payload sent and received as its bytes, without any serialization.
    /// </summary>
    public class RawPayload
    {
        public byte[] Payload { get; set; } = Array.Empty<byte>();
    }
}
