/*
 * Returns the terminal held by TerminalService only when its ID equals the one asked for; with no
 * loaded terminal the result is null.
 */
using PrirerenStd.Security.Transaction.Interfaces;
using SelneNix.Services;

namespace SelneNix.Security.Transaction;

public class TerminalSecurityProvider : ITerminalSecurityProvider
{
    public ITerminal? GetTerminal(string terminalId)
    {
        if (TerminalService.Instance.CurrentTerminal?.Id != terminalId)
        {
            return null;
        }

        return TerminalService.Instance.CurrentTerminal;
    }
}
