/*
 * Runs a signed, encrypted, time-limited transaction protocol in two flavours: public, keyed from
 * configuration, and terminal, keyed per terminal fetched by id. Generation wraps the caller's
 * serialized payload in a ProtectedPayload with a reference date and its time print, encrypts it,
 * signs the encrypted text and emits "signature.payload" as version 1. Decoding checks the
 * terminal and version, splits the string, recomputes and compares the signature, then decrypts
 * and deserializes, and finally checks the date window. Each rejection returns a TransactionStatus
 * instead of throwing. Subclasses supply the four primitives, and the configuration and terminal
 * provider are fetched lazily on first use.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using PrirerenStd.Configuration;
using PrirerenStd.Security.Transaction.Configuration;
using PrirerenStd.Security.Transaction.Interfaces;
using PrirerenStd.Security.Transaction.Model;
using PrirerenStd.Security;
using ObroTor.Security;
using NLog;
using PrirerenStd.Serialization.Json;

#pragma warning disable CS8603 // Possible null reference return.

namespace ObroTor.Transaction
{
    public abstract class TransactionSecurityProviderBase : ITransactionSecurityProvider
    {
        /// <summary>
        /// Separator between the signature and the encrypted payload; neither part may contain it,
        /// or the split is rejected.
        /// </summary>
        public const string SignatureSpacerPattern = ".";
        private readonly DateTime? _referenceTime;
        /// <summary>
        /// Resolved only on the first terminal operation, so the provider needs to be registered in
        /// the factory by then, not at construction.
        /// </summary>
        private readonly Lazy<ITerminalSecurityProvider> _terminalSecurityProvider = new(() => SecurityProviderFactory.Instance.GetProvider<ITerminalSecurityProvider>());
        private Logger _logger = LogManager.GetCurrentClassLogger();

        internal abstract string GetTimePrint(DateTime time, ITerminal? terminal = null);
        internal abstract string EncodePayload(string payload, ITerminal? terminal = null);
        internal abstract string DecodePayload(string payload, ITerminal? terminal = null);
        internal abstract string SignPayload(string payload, ITerminal? terminal = null);

        /// <summary>
        /// A reference time given at construction pins both generation and expiry checks to that
        /// instant; otherwise the current UTC time is read on each access.
        /// </summary>
        private DateTime ReferenceTime => _referenceTime ?? DateTime.UtcNow;
        protected SecurityHelper SecurityHelper { get; }
        /// <summary>
        /// Loaded on first access; keys and time spans then stay fixed for this instance.
        /// </summary>
        protected Lazy<TransactionConfiguration> Configuration { get; } =
            new(() => ConfigurationProvider.Instance.GetConfiguration<TransactionConfiguration>());

        public TransactionSecurityProviderBase(bool useRandom, DateTime? referenceTime = null)
        {
            SecurityHelper = new SecurityHelper(useRandom);
            _referenceTime = referenceTime;
        }

        public PublicSignedTransaction GeneratePublicTransaction(string payload = "")
        {
            var dateReference = ReferenceTime;
            // The same date goes into both the time print and the payload, so a decoder can
            // recompute the print from the decrypted date.
            var timePrint = GetTimePrint(dateReference);

            var encodedProtectedPayload = EncodeProtectedPayload(new ProtectedPayload
                {Date = dateReference, TimePrint = timePrint, SerializedPayload = payload});

            // The signature covers the encrypted text, so it can be checked before anything is
            // decrypted.
            var signature = SignPayload(encodedProtectedPayload);

            var transaction = new PublicSignedTransaction
            {
                EncodedSignedPayload = signature + SignatureSpacerPattern + encodedProtectedPayload,
                Version = TransactionProtocolVersion.Version1
            };

            return transaction;
        }

        public PublicSignedTransaction GeneratePublicTransaction<T>(T payload)
        {
            // The payload is serialized to compact JSON, and DecodePublicTransaction<T> must use a
            // matching type to read it back.
            return GeneratePublicTransaction(SerializePayload(payload));
        }

        public (string serializedPayload, TransactionStatus transactionStatus) DecodePublicTransaction(
            PublicSignedTransaction transaction)
        {
            if (transaction.Version != TransactionProtocolVersion.Version1)
            {
                _logger.Debug($"Version not supported : {transaction.Version}");
                // On every failure status the payload element is null; null! only silences the
                // nullable warning.
                return (serializedPayload: null!, TransactionStatus.TransactionVersionNotSupported);
            }

            // A malformed string yields two empty parts. The signature of an empty payload never
            // equals an empty signature, so this ends in the invalid-signature status.
            var (encodedPayload, payloadSignature) = GetPayloadAndSignature(transaction.EncodedSignedPayload);
            var signature = SignPayload(encodedPayload);

            if (!SignaturesMatch(signature, payloadSignature))
            {
                _logger.Debug("Signature invalid :");
                _logger.Debug("Ref : " + payloadSignature);
                _logger.Debug("Payload : " + encodedPayload);

                return (serializedPayload: null!, TransactionStatus.TransactionInvalidPublicSignature);
            }

            // Decrypts with the public key and parses the ProtectedPayload JSON; null means the
            // JSON could not be read.
            var decodedPayload = DecodeProtectedPayload(encodedPayload);

            if (decodedPayload == null)
            {
                _logger.Debug("FailedToDeserializeProtectedPayload");
                return (serializedPayload: null!, TransactionStatus.TransactionFailedToDeserializeProtectedPayload);
            }

            // A time-print mismatch is only logged; decoding continues and the date window below
            // decides.
            if (!string.Equals(GetTimePrint(decodedPayload.Date), decodedPayload.TimePrint))
                _logger.Debug($"InvalidTimePrint : Date : {decodedPayload.Date}, expected : {decodedPayload.TimePrint}");

            // The date judged here is the one covered by the already verified signature.
            if (!IsValidTime(decodedPayload.Date))
            {
                _logger.Debug("InvalidTime");
                return (serializedPayload: null!, TransactionStatus.TransactionInvalidTime);
            }

            return (decodedPayload.SerializedPayload, TransactionStatus.TransactionSuccess);
        }

        public (T deserializedPayload, TransactionStatus transactionStatus) DecodePublicTransaction<T>(
            PublicSignedTransaction transaction)
        {
            (var serializedPayload, TransactionStatus status) = DecodePublicTransaction(transaction);
            // Failure statuses from the string overload pass through unchanged, together with
            // default(T).
            if (status != TransactionStatus.TransactionSuccess)
                return (default(T)!, status);

            try
            {
                return (DeserializePayload<T>(serializedPayload), TransactionStatus.TransactionSuccess);
            }
            catch (Exception e)
            {
                // Reached only when the inner payload's JSON cannot be deserialized as T, which
                // gets its own status.
                return (default(T)!, TransactionStatus.TransactionFailedToDeserialize);
            }
        }

        public TerminalSignedTransaction GenerateTerminalTransaction(string terminalId, string payload = "")
        {
            var terminal = _terminalSecurityProvider.Value.GetTerminal(terminalId);
            // Generation throws for an unknown or disabled terminal, whereas decoding reports the
            // same case as a status.
            if (terminal == null || terminal.State != TerminalState.Enabled)
                throw new Exception("Terminal Id is not valid : " + terminalId);

            var dateReference = ReferenceTime;
            var timePrint = GetTimePrint(dateReference, terminal);
            var encodedProtectedPayload = EncodeProtectedPayload(new ProtectedPayload
                {Date = dateReference, TimePrint = timePrint, SerializedPayload = payload}, terminal);
            var signature = SignPayload(encodedProtectedPayload, terminal);

            var transaction = new TerminalSignedTransaction
            {
                TerminalId = terminalId, EncodedSignedPayload = signature + SignatureSpacerPattern + encodedProtectedPayload,
                Version = TransactionProtocolVersion.Version1
            };

            return transaction;
        }

        public TerminalSignedTransaction GenerateTerminalTransaction<T>(T payload, string terminalId)
        {
            return GenerateTerminalTransaction(terminalId, SerializePayload(payload));
        }

        public (string serializedPayload, TransactionStatus transactionStatus) DecodeTerminalTransaction(
            TerminalSignedTransaction transaction)
        {
            // Terminal checks run before the version check, so an unknown terminal reports
            // TransactionTerminalNotFound even when the version is unsupported.
            if (string.IsNullOrEmpty(transaction.TerminalId))
            {
                _logger.Debug("Terminal Id can not be null or empty");
                return (serializedPayload: null!, TransactionStatus.TransactionTerminalNotFound);
            }

            var terminal = _terminalSecurityProvider.Value.GetTerminal(transaction.TerminalId);
            if (terminal == null || terminal.State != TerminalState.Enabled)
            {
                _logger.Debug("No terminal or not enabled");
                return (serializedPayload: null!, TransactionStatus.TransactionTerminalNotFound);
            }

            if (transaction.Version != TransactionProtocolVersion.Version1)
            {
                _logger.Debug("Version Unknown");
                return (serializedPayload: null!, TransactionStatus.TransactionVersionNotSupported);
            }

            var (encodedPayload, payloadSignature) = GetPayloadAndSignature(transaction.EncodedSignedPayload);
            // Recomputed with this terminal's key, so a transaction signed with another terminal's
            // key or the public key fails the comparison below.
            var signature = SignPayload(encodedPayload, terminal);

            if (!SignaturesMatch(signature, payloadSignature))
            {
                _logger.Debug("Signature invalid :");
                _logger.Debug("Ref : " + payloadSignature);
                _logger.Debug("Payload : " + encodedPayload);

                return (serializedPayload: null!, TransactionStatus.TransactionInvalidPublicSignature);
            }


            var decodedPayload = DecodeProtectedPayload(encodedPayload, terminal);
            if (decodedPayload == null)
            {
                _logger.Debug("Failed to deserialize");
                return (serializedPayload: null!, TransactionStatus.TransactionFailedToDeserializeProtectedPayload);
            }


            if (!string.Equals(GetTimePrint(decodedPayload.Date, terminal), decodedPayload.TimePrint))
                _logger.Debug(
                    $"InvalidTimePrint : Date : {decodedPayload.Date}, expected : {decodedPayload.TimePrint}");

            if (!IsValidTime(decodedPayload.Date))
            {
                _logger.Debug("InvalidTime");
                return (serializedPayload: null!, TransactionStatus.TransactionInvalidTime);
            }


            return (decodedPayload.SerializedPayload, TransactionStatus.TransactionSuccess);
        }

        public (T deserializedPayload, TransactionStatus transactionStatus) DecodeTerminalTransaction<T>(
            TerminalSignedTransaction transaction)
        {
            (var serializedPayload, TransactionStatus status) = DecodeTerminalTransaction(transaction);
            if (status != TransactionStatus.TransactionSuccess)
                return (default(T)!, status);

            try
            {
                return (DeserializePayload<T>(serializedPayload), TransactionStatus.TransactionSuccess);
            }
            catch (Exception e)
            {
                return (default(T)!, TransactionStatus.TransactionFailedToDeserialize);
            }
        }

        private static bool SignaturesMatch(string expected, string actual)
        {
            // Null is compared as empty text, and the running time does not depend on where the
            // bytes differ.
            return CryptographicOperations.FixedTimeEquals(
                Encoding.UTF8.GetBytes(expected ?? string.Empty),
                Encoding.UTF8.GetBytes(actual ?? string.Empty));
        }

        internal (string encodedPayload, string signature) GetPayloadAndSignature(string signedPayload)
        {
            if (!signedPayload.Contains(SignatureSpacerPattern))
                return (string.Empty, string.Empty);

            var split = signedPayload.Split(SignatureSpacerPattern);

            if (split.Length != 2)
                return (string.Empty, string.Empty);

            // The input is "signature.payload" but the tuple is returned payload first. Example:
            // "abc.xyz" gives ("xyz", "abc"), while "abc" or "a.b.c" gives two empty strings.
            return (split[1], split[0]);
        }

        internal string SerializePayload<T>(T payload)
        {
            return new JsonSerializer<T>().ToJsonString(payload, false);
        }

        internal T DeserializePayload<T>(string payload)
        {
            return new JsonSerializer<T>().FromJsonString(payload);
        }

        internal string EncodeProtectedPayload(ProtectedPayload protectedPayload, ITerminal? terminal = null)
        {
            var serializedProtectedPayload =
                new JsonSerializer<ProtectedPayload>().ToJsonString(protectedPayload, false);
            // Encryption is left to the subclass, which uses the terminal's key when one is given
            // and the public key otherwise.
            return EncodePayload(serializedProtectedPayload, terminal);
        }

        internal bool IsValidTime(DateTime transactionDate)
        {
            // The window is inclusive: reference minus ExpirationSpan up to reference plus
            // FutureSpan. Example with a 5-minute expiration, 1-minute future span and reference
            // 12:00: 11:56 passes. 11:54 fails because 11:59 < 12:00, and 12:02 fails because
            // 12:01 > 12:00.
            return transactionDate + Configuration.Value.ExpirationSpan >= ReferenceTime &&
                   transactionDate - Configuration.Value.FutureSpan <= ReferenceTime;
        }

        internal ProtectedPayload? DecodeProtectedPayload(string encodedProtectedPayload, ITerminal? terminal = null)
        {
            var protectedPayload = DecodePayload(encodedProtectedPayload, terminal);
            var deserializer = new JsonSerializer<ProtectedPayload>();
            try
            {
                // Only the JSON step is inside the try, so a parse failure yields null and the
                // caller reports TransactionFailedToDeserializeProtectedPayload.
                return deserializer.FromJsonString(protectedPayload);
            }
            catch (Exception e)
            {
                return null;
            }
        }
    }
}
