/*
 * Describes signed transactions: a configuration holding the shared public key and the accepted
 * date window, the models for transactions and their payloads, and the provider interfaces. A
 * public transaction carries only an encoded payload and a version, while a terminal transaction
 * also names its terminal. ITerminalSecurityProvider looks a terminal up by that id and exposes
 * its key and state. Each Generate method has a matching Decode that returns the payload together
 * with a TransactionStatus.
 */
namespace PrirerenStd.Security.Transaction.Configuration
{
    using System;

    using Newtonsoft.Json;

    using PrirerenStd.Configuration;

    /// <summary>
    /// The public key of public transactions and how far a transaction date may lie in the past or future, in seconds.
    /// </summary>
    public class TransactionConfiguration : IConfiguration
    {
        /// <summary>
        /// Built anew on each read, so it holds the defaults: a null key and 300-second windows;
        /// JsonIgnore keeps it out of the stored JSON.
        /// </summary>
        [JsonIgnore]
        public IConfiguration DefaultValue => new TransactionConfiguration();

        public string PublicTransactionKey { get; set; }

        public int ExpirationTime { get; set; } = 300;

        public int FutureTime { get; set; } = 300;

        /// <summary>
        /// Derived from the seconds on every read and not serialized, so only ExpirationTime and
        /// FutureTime are stored; 300 gives five minutes.
        /// </summary>
        [JsonIgnore]
        public TimeSpan ExpirationSpan => TimeSpan.FromSeconds(this.ExpirationTime);

        [JsonIgnore]
        public TimeSpan FutureSpan => TimeSpan.FromSeconds(this.FutureTime);
    }
}

namespace PrirerenStd.Security.Transaction.Model
{
    using System;

    public enum TerminalState
    {
        Disabled,

        Enabled,

        /// <summary>
        /// An alias with the same underlying value as Enabled, so the two compare equal.
        /// </summary>
        Active = Enabled,
    }

    public enum TransactionProtocolVersion
    {
        /// <summary>
        /// Unknown is 0, the default, so an unset version reads as Unknown.
        /// </summary>
        Unknown,

        Version1,
    }

    public enum TransactionStatus
    {
        /// <summary>
        /// TransactionSuccess is 0, the default value of the type.
        /// </summary>
        TransactionSuccess,

        TransactionVersionNotSupported,

        TransactionInvalidPublicSignature,

        TransactionFailedToDeserializeProtectedPayload,

        TransactionInvalidTime,

        TransactionFailedToDeserialize,

        TransactionTerminalNotFound,
    }

    public class PublicSignedTransaction
    {
        public string EncodedSignedPayload { get; set; }

        public TransactionProtocolVersion Version { get; set; }
    }

    public class TerminalSignedTransaction
    {
        public string TerminalId { get; set; }

        public string EncodedSignedPayload { get; set; }

        public TransactionProtocolVersion Version { get; set; }
    }

    public class ProtectedPayload
    {
        /// <summary>
        /// The date that the ExpirationSpan and FutureSpan windows of the configuration bound.
        /// </summary>
        public DateTime Date { get; set; }

        public string TimePrint { get; set; }

        public string SerializedPayload { get; set; }
    }
}

namespace PrirerenStd.Security.Transaction.Interfaces
{
    using PrirerenStd.Security.Transaction.Model;

    public interface ITerminal
    {
        string Id { get; }

        string TerminalTransactionKey { get; }

        TerminalState State { get; }
    }

    public interface ITerminalSecurityProvider
    {
        ITerminal? GetTerminal(string terminalId);
    }

    public interface ITransactionSecurityProvider
    {
        PublicSignedTransaction GeneratePublicTransaction(string payload = "");

        PublicSignedTransaction GeneratePublicTransaction<T>(T payload);

        (string serializedPayload, TransactionStatus transactionStatus) DecodePublicTransaction(PublicSignedTransaction transaction);

        (T deserializedPayload, TransactionStatus transactionStatus) DecodePublicTransaction<T>(PublicSignedTransaction transaction);

        TerminalSignedTransaction GenerateTerminalTransaction(string terminalId, string payload = "");

        /// <summary>
        /// Unlike the string overload, the payload comes first and the terminal id second.
        /// </summary>
        TerminalSignedTransaction GenerateTerminalTransaction<T>(T payload, string terminalId);

        (string serializedPayload, TransactionStatus transactionStatus) DecodeTerminalTransaction(TerminalSignedTransaction transaction);

        (T deserializedPayload, TransactionStatus transactionStatus) DecodeTerminalTransaction<T>(TerminalSignedTransaction transaction);
    }
}
