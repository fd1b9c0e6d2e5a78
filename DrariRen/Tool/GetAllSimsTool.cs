/*
 * Lists the account's SIMs: a new provider is handed to SimController.InsertSimCard, and the Iccid
 * of each returned card is reported as its own progress message.
 */
using PrirerenStd.SystemExt.Utils;

using DrariRen.Controller;
using DrariRen.Providers;

namespace DrariRen.Tool;

public class GetAllSimsTool : IExecutableTool
{
    public string Name => "Get all Sims";

    public string Description => "Get a List of SIMs for the current account";

    public string Version => "1.0.0.0";

    public Task Execute(IProgress<ExecutionProgress> progress = null, CancellationToken cancellationToken = default, object parameters = null)
    {
        progress?.Report(
            new ExecutionProgress { 
                Message = "Starting...", 
                Percent = 0 
            }
        );

        var provider = new OnceProvider();

        var simCards = SimController.InsertSimCard(provider);
        // A null or empty result counts as failure; on success the count goes out at 20 percent,
        // the Iccid lines carry no percent, and a final message closes at 100.
        if (simCards != null && simCards.Count > 0)
        {
            progress?.Report(new ExecutionProgress { Message = $"{simCards.Count} Sim cards found", Percent = 20 });

            progress?.Report(new ExecutionProgress { Message = "Iccids :" });

            foreach(var simCard in simCards)
                progress?.Report(new ExecutionProgress { Message = "- " + simCard.Iccid });

            progress?.Report(new ExecutionProgress { Percent = 100, Success = true });
        }
        else
            progress?.Report(new ExecutionProgress { Message = "No sim card found", Success = false });
        return Task.CompletedTask;
    }
}
