/*
 * Builds the Iccid/Imsi join table by paging through every SIM the provider reports, 100 per
 * request, and inserting each pair whose Imsi is not yet stored. A first call for page 1 reads the
 * account-wide TotalSimCount, which sizes the paging loop and decides whether any work is needed.
 * New rows are collected in memory and written in one InsertAll after the loop, so a cancelled run
 * writes nothing.
 */
using PrirerenStdDatabase.Context;

using DrariRen.Model;
using DrariRen.Providers;

using PrirerenStd.SystemExt.Utils;

namespace DrariRen.Tool;

public class CreateOrRefreshSimCardIdentificationTableTool : IExecutableTool
{
    public string Name => "CreateOrRefreshSimCardIdentificationTableTool";

    public string Description => "Outil pour créer ou rafraichir la table de jointure entre Iccid et Imsi";

    public string Version => "1.0";
    public Task Execute(IProgress<ExecutionProgress> progress = null, CancellationToken cancellationToken = default, object parameters = null)
    {
        var db = PrirerenStdDatabase.Context.IdbContextFactory.Implementation.MakeContext();

        var provider = new OnceProvider();
        var allSimRawInformation = provider.GetAllSimRawInformation(1, 100);

        // A null list and an empty list both end here; the separate null test is needed because
        // the lifted comparison on a null list yields false.
        if (allSimRawInformation?.Count <= 0 || allSimRawInformation == null)
        {
            progress?.Report(new ExecutionProgress { Message = "no Sim cards found", Percent = 1 });
            return Task.CompletedTask;
        }
        var totalSim = allSimRawInformation[0].TotalSimCount;
        progress?.Report(new ExecutionProgress { Message = $"{totalSim} Sim cards found", Percent = 1 });

        // With TotalSimCount 250 this gives pageCount 2 and lastPageCount 50; lastPageCount is
        // only reported, and the loop below picks up the remainder through its extra page.
        var pageCount = (totalSim / 100);
        var lastPageCount = (totalSim % 100);
        progress?.Report(new ExecutionProgress { Message = $"{pageCount} page of 100 sim and a last query of {lastPageCount}", Percent = 5 });

        // The whole table is loaded before projecting; the resulting Imsi list serves both the
        // size check below and the duplicate filter in the loop.
        var storedImsis = db.QueryCollection<SimCardIdentification>()
            .ToList()
            .Select(x => x.Imsi)
            .ToList();

        // Only counts are compared, so a table of the same size is left untouched whatever its
        // content.
        if (storedImsis.Count == totalSim)
        {
            progress?.Report(new ExecutionProgress { Message = "DB Table has the same size than simCard Count -> NO UPDATE", Percent = 100, Success = true });
            return Task.CompletedTask;
        }
        var resultTransaction = new List<SimCardIdentification>();

        if (!pageCount.HasValue)
            return Task.CompletedTask;


        var percentageHelper = new PercentHelper(5, 98, pageCount.Value);

        // Runs one page past pageCount to pick up the remainder; when the total is an exact
        // multiple of 100 that extra page is still requested.
        for (var currentPage = 1; currentPage <= (pageCount + 1) && !cancellationToken.IsCancellationRequested; currentPage++)
        {
            var information = provider.GetAllSimRawInformation(currentPage, 100);
            if (information != null)
            {
                progress?.Report(percentageHelper.GetValue(currentPage));
                // SIMs missing either identifier are dropped, as are Imsis already in the table; a
                // page that comes back null is skipped without a message.
                resultTransaction.AddRange(information
                    .Where(sim => sim.Imsi != null && sim.Iccid != null && !storedImsis.Contains(sim.Imsi))
                    .Select(sim => new SimCardIdentification
                    {
                        Iccid = sim.Iccid!,
                        Imsi = sim.Imsi!
                    })
                );
            }
        }
        if (cancellationToken.IsCancellationRequested)
        {
            progress?.Report(new ExecutionProgress { Message = "Tool cancelled by user", Success = false });
            return Task.CompletedTask;
        }
        db.InsertAll(resultTransaction);
        // The already-in-DB figure is total minus inserted, so 250 total with 40 inserted reports
        // 210.
        progress?.Report(new ExecutionProgress { Message = $"{resultTransaction.Count} information inserted - {totalSim - resultTransaction.Count} already in DB", Percent = 100, Success = true });

        return Task.CompletedTask;
    }
}
