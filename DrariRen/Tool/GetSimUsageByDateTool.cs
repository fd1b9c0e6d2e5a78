/*
 * Reports daily data usage for one SIM over a date range. Parameters must be a
 * GetSimUsageByDateParameter with an Iccid and both dates set. The provider's single answer is
 * then checked through its IsSuccessful flag before each day in DailyUsageList is expanded into
 * four messages.
 */
using PrirerenStd.SystemExt.Utils;

using DrariRen.Providers;
using DrariRen.Tool.Parameter;

namespace DrariRen.Tool;

public class GetSimUsageByDateTool : IExecutableTool
{
    public string Name => "Get Sim usage by date";

    public string Description => "Query the SIM data and SMS usage over a given period of time.";

    public string Version => "1.0.0.0";

    public Task Execute(IProgress<ExecutionProgress> progress = null, CancellationToken cancellationToken = default, object parameters = null)
    {
        progress?.Report(
            new ExecutionProgress { 
                Message = "Starting...", 
                Percent = 0 
            }
        );

        if (parameters is not GetSimUsageByDateParameter simParameter)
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

        // An unset DateTime equals DateTime.MinValue, so the <= test rejects default dates; the
        // order of StartDate and EndDate is not checked here.
        if (string.IsNullOrEmpty(simParameter.Iccid)
            || simParameter.StartDate <= DateTime.MinValue
            || simParameter.EndDate <= DateTime.MinValue)
        {
            progress?.Report(
                new ExecutionProgress {
                    Message = "Parameters 'Iccid', 'StartDate' and 'EndDate' can't be null",
                    Success = false
                }
            );
            return Task.CompletedTask;
        }

        progress?.Report(new ExecutionProgress { Percent = 20 });

        var provider = new OnceProvider();

        // The dates are passed through unchanged; the provider decides how the range bounds are
        // interpreted. A failed request comes back flagged unsuccessful rather than null.
        var simUsageByDate = provider.GetSimUsageByDate(simParameter.Iccid, simParameter.StartDate, simParameter.EndDate);

        // Comparing with true treats a null response and a false flag alike as not found.
        if(simUsageByDate?.IsSuccessful != true)
        {
            progress?.Report(
                new ExecutionProgress { 
                    Message = "Impossible to find sim with iccid " + simParameter.Iccid,
                    Success = false
                }
            );
        } else
        {
            progress?.Report(new ExecutionProgress { Message = "Iccid : '" + simParameter.Iccid + "'" });
            // A successful response with no DailyUsageList still finishes with Success, after
            // printing only the Iccid line.
            if (simUsageByDate.DailyUsageList != null)
            {
                foreach (var item in simUsageByDate.DailyUsageList)
                {
                    // Each day gives a header line with its date and volume, then volume, received
                    // volume and sent volume on separate lines; a missing Usage leaves those
                    // values blank.
                    progress?.Report(new ExecutionProgress { Message = $"- {item.Date} : {item.Usage?.Volume}" });
                    progress?.Report(new ExecutionProgress { Message = $"Volume : {item.Usage?.Volume}" });
                    progress?.Report(new ExecutionProgress { Message = $"VolumeRx : {item.Usage?.VolumeRx}" });
                    progress?.Report(new ExecutionProgress { Message = $"VolumeTx : {item.Usage?.VolumeTx}" });
                }
            }
            progress?.Report(new ExecutionProgress { Percent = 100, Success = true });
        }

        return Task.CompletedTask;
    }
}
