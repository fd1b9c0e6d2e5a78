/*
 * Holds a terminal's ID and transaction key in memory; each new instance starts Active, while key
 * and state may change later.
 */
using PrirerenStd.Security.Transaction.Interfaces;
using PrirerenStd.Security.Transaction.Model;

namespace SelneNix.Services;

public class MauiTerminal : ITerminal
{
    public MauiTerminal(string id, string terminalTransactionKey)
    {
        Id = id;
        TerminalTransactionKey = terminalTransactionKey;
        State = TerminalState.Active;
    }

    public string Id { get; }

    public string TerminalTransactionKey { get; set; }

    public TerminalState State { get; set; }
}
