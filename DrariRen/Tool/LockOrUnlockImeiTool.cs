/*
 * Tool that checks its parameter object, then locks or unlocks one SIM's IMEI through a new
 * OnceProvider, reporting progress at 0, 20 and 100 percent. All work runs synchronously before an
 * already completed task is returned.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using PrirerenStd.SystemExt.Utils;
using DrariRen.Providers;
using DrariRen.Tool.Parameter;

namespace DrariRen.Tool;

public class LockOrUnlockImeiTool : IExecutableTool
{
    public string Name => "Lock or unlock Imei";
    public string Description => "Lock or unlock Imei of a specific Sim.";
    public string Version => "1.0.0.0";
    
    public Task Execute(IProgress<ExecutionProgress>? progress = null, CancellationToken cancellationToken = default, object? parameters = null)
    {
        progress?.Report(new ExecutionProgress
        {
            Message = "Starting...",
            Percent = 0
        });
        
        // Any other type, or null, stops here with a failure report.
        if (parameters is not LockOrUnlockImeiParameter param)
        {
            progress?.Report(new ExecutionProgress
            {
                Message = "No parameter",
                Success = false
            });
            return Task.CompletedTask;
        }

        // An empty ICCID is refused as well as a null one.
        if (string.IsNullOrEmpty(param.Iccid))
        {
            progress?.Report(new ExecutionProgress
            {
                Message = "Parameter 'Iccid' can't be null",
                Success = false
            });
            return Task.CompletedTask;
        }
        
        progress?.Report(new ExecutionProgress {Percent = 20});

        OnceProvider onceProvider = new OnceProvider();

        // IsImeiLock picks LockImeiSim or UnlockImeiSim; either returns true only on a success
        // status.
        bool isSuccess = 
            param.IsImeiLock ? 
                onceProvider.LockImeiSim(param.Iccid) : 
                onceProvider.UnlockImeiSim(param.Iccid);

        string action = param.IsImeiLock ? "Lock" : "Unlock";
        
        // Only a success reports 100 percent; a failure report carries no percent.
        progress?.Report(isSuccess
            ? new ExecutionProgress(){Message = $"Sim with iccid '{param.Iccid}' {action}", Percent = 100, Success = isSuccess}
            : new ExecutionProgress(){Message = $"Impossible to {action} sim with iccid {param.Iccid}", Success = isSuccess});
        
        return Task.CompletedTask;
    }
}
