/*
 * Reports the connection state of one SIM chosen by Iccid. The parameters object must be a
 * SimIccidParameter with a non-empty Iccid; otherwise the run ends with an unsuccessful message
 * before any provider is created. After that, a single GetConnectionState call either yields null,
 * reported as not found, or a state whose fields are sent one per message.
 */
using PrirerenStd.SystemExt.Utils;

using DrariRen.Providers;
using DrariRen.Tool.Parameter;

namespace DrariRen.Tool;

public class GetConnectionStateTool : IExecutableTool
{
    public string Name => "Get connection state";

    public string Description => "Get the current status of a specific SIM card.";

    public string Version => "1.0.0.0";

    public Task Execute(IProgress<ExecutionProgress> progress = null, CancellationToken cancellationToken = default, object parameters = null)
    {
        progress?.Report(
            new ExecutionProgress {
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

        progress?.Report(new ExecutionProgress { Percent = 20 });

        var provider = new OnceProvider();

        var connectionState = provider.GetConnectionState(simParameter.Iccid);

        if (connectionState == null)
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
            // These lines are reported as plain strings rather than ExecutionProgress objects;
            // only the operator line at the end sets Percent 100 and Success.
            progress?.Report($"Iccid : '{simParameter.Iccid}'");
            progress?.Report($"Connection state : '{connectionState.SimStatusString}'");
            // Each link of the location chain is null-tolerant, so a missing location, country or
            // operator shows up as empty text; longitude and latitude are read from the country
            // entry.
            progress?.Report($"Country : '{connectionState.Location?.Country?.Name}' ({connectionState.Location?.Country?.IsoCode})");
            progress?.Report($"Longitude : '{connectionState.Location?.Country?.Longitude}'");
            progress?.Report($"Latitude : '{connectionState.Location?.Country?.Latitude}'");
            progress?.Report(new ExecutionProgress{ Message = $"Operator : '{connectionState.Location?.Operator?.Name}'", Percent = 100, Success = true });
        }

        return Task.CompletedTask;
    }
}
