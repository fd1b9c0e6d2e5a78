/*
 * Reports the remaining and total added data volume for one SIM. Parameters must be a
 * SimIccidParameter with a non-empty Iccid; otherwise an unsuccessful message ends the run before
 * any provider call. A null GetTotalDataUsage result is reported as not found; otherwise three
 * messages follow, the last carrying Percent 100 and Success.
 */
using PrirerenStd.SystemExt.Utils;

using DrariRen.Providers;
using DrariRen.Tool.Parameter;

namespace DrariRen.Tool;

public class GetTotalDataUsageTool : IExecutableTool
{
    public string Name => "Get total data usage";

    public string Description => "Get the current data quota of a particular SIM.";

    public string Version => "1.0.0.0";

    public Task Execute(IProgress<ExecutionProgress> progress = null, CancellationToken cancellationToken = default, object parameters = null)
    {
        progress?.Report(
            new ExecutionProgress
            {
                Message = "Starting...",
                Percent = 0
            }
        );

        if (parameters is not SimIccidParameter simParameter)
        {
            progress?.Report(
                new ExecutionProgress
                {
                    Message = "No parameter",
                    Success = false
                }
            );
            return Task.CompletedTask;
        }

        if (string.IsNullOrEmpty(simParameter.Iccid))
        {
            progress?.Report(
                new ExecutionProgress
                {
                    Message = "Parameter 'Iccid' can't be null",
                    Success = false
                }
            );
            return Task.CompletedTask;
        }

        // Sent only after both checks pass, so a failed run never reports beyond 0 percent.
        progress?.Report(new ExecutionProgress { Percent = 20 });

        var provider = new OnceProvider();

        var totalDataUsage = provider.GetTotalDataUsage(simParameter.Iccid);

        if (totalDataUsage == null)
        {
            progress?.Report(
                new ExecutionProgress
                {
                    Message = "Impossible to find sim with iccid " + simParameter.Iccid,
                    Success = false
                }
            );
        }
        else
        {
            progress?.Report(new ExecutionProgress { Message = "Iccid : '" + simParameter.Iccid + "'" });
            // Volume is the remaining volume and Total Volume the total added volume, both printed
            // inside quotes with default number formatting.
            progress?.Report(new ExecutionProgress { Message = $"Volume : '{totalDataUsage.RemainingVolumeDouble}'" });
            progress?.Report(new ExecutionProgress { Message = $"Total Volume : '{totalDataUsage.TotalAddedVolumeDouble}' ", Percent = 100, Success = true });
        }

        return Task.CompletedTask;
    }
}
