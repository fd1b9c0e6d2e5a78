/*
 * Supplies the concrete primitives for the transaction protocol that
 * TransactionSecurityProviderBase runs. Each primitive uses the configured public transaction key
 * when no terminal is given, and the terminal's own key otherwise. Time prints are SHA-512 hex of
 * a formatted UTC time plus the key, and payloads are encrypted with the key reversed. Signatures
 * are Base64Url of a SHA-512 hex digest of the payload plus the key.
 */
using System;
using System.Linq;
using PrirerenStd.Security.Transaction.Configuration;
using PrirerenStd.Security.Transaction.Interfaces;
using PrirerenStd.Security.Transaction.Model;
using PrirerenStd.SystemExt;
using Microsoft.IdentityModel.Tokens;

namespace ObroTor.Transaction
{
    public class TransactionSecurityProvider : TransactionSecurityProviderBase
    {
        public TransactionSecurityProvider(bool useRandom = true, DateTime? referenceTime = null) 
            : base(useRandom, referenceTime) 
        {
        }

        internal override string GetTimePrint(DateTime time, ITerminal? terminal = null)
        {
            if (terminal == null)
                return SecurityHelper.ComputeSha512Hash(time.SetUtc().ToString("T’‘MM’yyyy’-‘dd’HH’:’mm’:’ss") + Configuration.Value.PublicTransactionKey);

            return SecurityHelper.ComputeSha512Hash(time.SetUtc().ToString("T’‘dd’HH’‘MM’yyyy’-:’mm’:’ss") + terminal.TerminalTransactionKey);
        }

        internal override string EncodePayload(string payload, ITerminal? terminal = null)
        {
            if (terminal == null)
                return SecurityHelper.Encode(payload, new string(Configuration.Value.PublicTransactionKey.Reverse().ToArray()));

            return SecurityHelper.Encode(payload, new string(terminal.TerminalTransactionKey.Reverse().ToArray()));
        }

        internal override string DecodePayload(string payload, ITerminal? terminal = null)
        {
            if (terminal == null)
                return SecurityHelper.Decode(payload, new string(Configuration.Value.PublicTransactionKey.Reverse().ToArray()));

            return SecurityHelper.Decode(payload, new string(terminal.TerminalTransactionKey.Reverse().ToArray()));
        }

        internal override string SignPayload(string payload, ITerminal? terminal = null)
        {
            // Base64Url output never contains '.', which lets the base class join signature and
            // payload with a dot and split them again.
            return Base64UrlEncoder.Encode(SecurityHelper.ComputeSha512Hash(payload + (terminal == null ? Configuration.Value.PublicTransactionKey : terminal.TerminalTransactionKey)));
        }
    }
}
