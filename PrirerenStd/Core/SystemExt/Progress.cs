namespace PrirerenStd.SystemExt.Utils
{
    /// <summary>
    /// A step of a long execution reported through IProgress: a message, a percent (0 to 100) and whether it went
    /// well. A plain message or a plain percent converts to one.
    /// </summary>
    public class ExecutionProgress
    {
        public string? Message { get; set; }

        public int Percent { get; set; }

        public bool Success { get; set; }

        public static implicit operator ExecutionProgress(string message) => new ExecutionProgress { Message = message };

        public static implicit operator ExecutionProgress(int percent) => new ExecutionProgress { Percent = percent };

        public override string ToString() => $"{this.Percent}% {this.Message}";
    }

    /// <summary>
    /// Maps the steps 0 to stepCount linearly onto start to end: (0, 100, 4) gives 25 for step 1 and 100 for step 4.
    /// </summary>
    public class PercentHelper
    {
        private readonly int _start;
        private readonly int _end;
        private readonly int _stepCount;

        public PercentHelper(int start, int end, int stepCount)
        {
            this._start = start;
            this._end = end;
            this._stepCount = stepCount;
        }

        /// <summary>
        /// The value of the step, kept within start and end; with no steps at all every step is at the end.
        /// </summary>
        public int GetValue(int step)
        {
            if (this._stepCount <= 0)
                return this._end;
            step = Math.Clamp(step, 0, this._stepCount);
            return this._start + (int)((long)(this._end - this._start) * step / this._stepCount);
        }
    }
}
