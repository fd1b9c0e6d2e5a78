namespace PrirerenStd.SystemExt.Utils.Schedulers.Models.Interfaces
{
    using System;

    /// <summary>
    /// What a scheduled task is called.
    /// </summary>
    public interface ITaskInfo
    {
        string Name { get; set; }
    }

    /// <summary>
    /// When a scheduled task runs.
    /// </summary>
    public interface IScheduling
    {
        /// <summary>
        /// The next run (UTC) of a task scheduled at start, whose last run was due at lastRun (null before the first).
        /// </summary>
        DateTime GetNextRun(DateTime start, DateTime? lastRun);
    }
}

namespace PrirerenStd.SystemExt.Utils.Schedulers.Models
{
    using PrirerenStd.SystemExt.Utils.Schedulers.Models.Interfaces;

    public class TaskInfo : ITaskInfo
    {
        public string Name { get; set; } = string.Empty;
    }
}

namespace PrirerenStd.SystemExt.Utils.Schedulers.Schedulings
{
    using System;

    using PrirerenStd.SystemExt.Utils.Schedulers.Models.Interfaces;

    /// <summary>
    /// A first run Offset after the task is scheduled, then one run every Interval.
    /// </summary>
    public class IntervalOffsetScheduling : IScheduling
    {
        public TimeSpan Interval { get; set; }

        public TimeSpan Offset { get; set; }

        public DateTime GetNextRun(DateTime start, DateTime? lastRun)
        {
            return lastRun == null ? start + this.Offset : lastRun.Value + this.Interval;
        }
    }
}
