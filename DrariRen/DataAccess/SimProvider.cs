using DrariRen.Enum;
using DrariRen.Model;
using DrariRen.Providers;
using PrirerenStdDatabase.Context;

namespace DrariRen.DataAccess;

/// <summary>
/// The SIM cards stored in the database, each handled by the provider of its Mvno: the carrier's OnceProvider
/// for Mvno.Once.
/// </summary>
public class SimProvider : ISimProvider
{
    public Dictionary<Mvno, IMvnoProvider> Providers { get; set; } = new() { [Mvno.Once] = new OnceProvider() };

    /// <summary>
    /// Null when none is stored.
    /// </summary>
    public List<SimCard> GetSimList()
    {
        using var dbContext = IdbContextFactory.Implementation.MakeContext();
        List<SimCard> simCards = dbContext.QueryCollection<SimCard>().ToList();
        return simCards.Count > 0 ? simCards : null;
    }
}
