using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using PrirerenStd.SystemExt.Utils;
using PrirerenStd.SystemExt.Utils.Schedulers.Models;
using PrirerenStd.SystemExt.Utils.Schedulers.Models.Interfaces;
using PrirerenStd.SystemExt.Utils.Schedulers.Schedulings;
using PrirerenStdDatabase.Schedulers;
using DrariRen.Controller;
using DrariRen.DataAccess;
using DrariRen.Model;
using DrariRen.Providers;

namespace DrariRen.Tasks;

/// <summary>
/// Scheduled task that updates monthly and total consumption for every SIM, spacing the calls so
/// one pass fills the configured total duration.
/// </summary>
public class UpdateConsumptionTask : AsyncScheduledTask
{
    private readonly TimeSpan _totalUpdateDuration;
    private readonly TimeSpan? _simListUpdateDelay;
    private readonly ISimProvider _simProvider;
    private int _simIndex;
    private bool _isUpdating;
    private List<SimCard>? SimCards { get; set; }
    public override ITaskInfo TaskInfo { get; set; } = new TaskInfo{Name = nameof(UpdateConsumptionTask)};

    public override string Description => "Calcul de la conso par mois et " +
                                          "rafraichissement de la liste des sims à mettre à jour.";

    public TimeSpan DelayBetweenUpdate;
    public UpdateConsumptionTask(TimeSpan totalUpdateDuration,
        ISimProvider simProvider, TimeSpan? simListUpdateDelay = null)
    {
        _totalUpdateDuration = totalUpdateDuration;
        _simListUpdateDelay = simListUpdateDelay;
        _simProvider = simProvider;
        // The list is loaded once here, and each run reloads it in the background.
        SimCards = _simProvider.GetSimList();
        Schedulings = new List<IScheduling>
        {
            new IntervalOffsetScheduling
            {
                Interval = totalUpdateDuration
            }
        };
    }

    /// <summary>
    /// Shares the time left over the SIMs left. Example: 60 min over 10 SIMs gives 6 min; after 4
    /// SIMs at that pace, (60 - 24) / 6 still gives 6 min. A list with no SIM left to update keeps
    /// the delay as it is.
    /// </summary>
    private void RefreshDelayBetweenUpdate()
    {
        if(SimCards != null && SimCards.Count > _simIndex)
            DelayBetweenUpdate = (_totalUpdateDuration - (DelayBetweenUpdate * _simIndex)) / (SimCards.Count - _simIndex);
    }
    protected override void ExecuteInternal(IProgress<ExecutionProgress>? progress = null)
    {
        // Not awaited: the list reload runs in parallel with the loop below and replaces SimCards
        // and the delay while this run lasts.
        _isUpdating = true;
        Task.Run(RefreshSimListTask);                

        if (SimCards == null)
        {
            _isUpdating = false;
            progress?.Report(new ExecutionProgress
            {
                Message = "No sim card found",
                Percent = 100
            });
            return;
        }
        
        // The run goes through the list as it is now; a reload takes effect at the next run.
        List<SimCard> simCards = SimCards;
        // This pause gives the background reload time to set DelayBetweenUpdate before the first
        // wait.
        Thread.Sleep(1000);
        PercentHelper percent = new PercentHelper(0, 100, simCards.Count);
        
        for (_simIndex = 0; _simIndex < simCards.Count; _simIndex++)
        {
            SimCard sim = simCards[_simIndex];
            // A SIM whose MVNO has no registered provider is skipped.
            if (!_simProvider.Providers.ContainsKey(sim.Mvno))
                continue;

            IMvnoProvider provider = _simProvider.Providers[sim.Mvno];
                    
            SimController.UpdateMonthlyConsumption(sim.Iccid, provider);
            SimController.UpdateTotalConsumption(sim.Iccid, provider);

            progress?.Report(new ExecutionProgress
            {
                Message = $"Sim (iccid : {sim.Iccid}, label : {sim.Label} updated",
                Percent = percent.GetValue(_simIndex)
            });
            // With the default interval of zero, no pause happens here until the reload has
            // computed one.
            Thread.Sleep(DelayBetweenUpdate); //avoid polling request
        }

        progress?.Report($"{_simIndex} Updated ");
        _isUpdating = false;
        // Reset so the next run starts at the first SIM and the delay formula again counts from
        // zero.
        _simIndex = 0;
    }

    private async Task RefreshSimListTask()
    {
        // Keeps reloading until the run has ended; with no reload interval it reloads only once.
        do
        {
            SimCards = _simProvider.GetSimList();
            RefreshDelayBetweenUpdate();
            
            if(_simListUpdateDelay == null)
                break;

            await Task.Delay(_simListUpdateDelay.Value);
        }
        while (_isUpdating);
    }

}
