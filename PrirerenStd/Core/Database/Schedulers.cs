namespace PrirerenStdDatabase.Schedulers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using PrirerenStd.SystemExt.Utils;
    using PrirerenStd.SystemExt.Utils.Schedulers.Models.Interfaces;

    /// <summary>
    /// A job run by a <see cref="Scheduler"/> at the times its Schedulings give, off the scheduler's thread.
    /// </summary>
    public abstract class AsyncScheduledTask
    {
        public abstract ITaskInfo TaskInfo { get; set; }

        public abstract string Description { get; }

        /// <summary>
        /// A run is due at the earliest time one of them gives; with none the task never runs.
        /// </summary>
        public List<IScheduling> Schedulings { get; set; } = new List<IScheduling>();

        protected abstract void ExecuteInternal(IProgress<ExecutionProgress>? progress = null);

        /// <summary>
        /// One run, on a pool thread.
        /// </summary>
        public Task Execute(IProgress<ExecutionProgress>? progress = null)
        {
            return Task.Run(() => this.ExecuteInternal(progress));
        }
    }

    /// <summary>
    /// Runs each task added on its schedulings, one run of a task at a time, until stopped. A run that fails is
    /// reported to the task's progress and the next one is still made.
    /// </summary>
    public class Scheduler
    {
        private readonly CancellationTokenSource _stop = new CancellationTokenSource();

        private readonly List<Task> _loops = new List<Task>();

        public void Add(AsyncScheduledTask task, IProgress<ExecutionProgress>? progress = null)
        {
            lock (this._loops)
                this._loops.Add(Loop(task, progress, this._stop.Token));
        }

        /// <summary>
        /// No run starts any more; the returned task ends when the runs in progress have ended.
        /// </summary>
        public Task Stop()
        {
            this._stop.Cancel();
            lock (this._loops)
                return Task.WhenAll(this._loops);
        }

        private static async Task Loop(AsyncScheduledTask task, IProgress<ExecutionProgress>? progress, CancellationToken stop)
        {
            DateTime start = DateTime.UtcNow;
            DateTime? lastRun = null;
            while (task.Schedulings.Count > 0)
            {
                DateTime next = task.Schedulings.Min(scheduling => scheduling.GetNextRun(start, lastRun));
                try
                {
                    TimeSpan wait = next - DateTime.UtcNow;
                    await Task.Delay(wait > TimeSpan.Zero ? wait : TimeSpan.Zero, stop);
                }
                catch (OperationCanceledException)
                {
                    return;
                }

                lastRun = next;
                try
                {
                    await task.Execute(progress);
                }
                catch (Exception e)
                {
                    progress?.Report(new ExecutionProgress { Message = $"{task.TaskInfo.Name} failed: {e.Message}", Success = false });
                }
            }
        }
    }
}
