namespace PrirerenStd.Workers
{
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// A background job run once: <see cref="Run"/> calls OnStart, keeps running until RequestStop is called (by the
    /// worker itself or from outside) or the token is cancelled, then calls OnStop.
    /// </summary>
    public abstract class Worker
    {
        private readonly TaskCompletionSource _stopRequested = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);

        protected abstract Task OnStart();

        protected abstract Task OnStop();

        /// <summary>
        /// Ends the run: Run calls OnStop and returns. A request made before or during OnStart ends the run once
        /// OnStart returns.
        /// </summary>
        public void RequestStop()
        {
            this._stopRequested.TrySetResult();
        }

        public async Task Run(CancellationToken cancellationToken = default)
        {
            using CancellationTokenRegistration registration = cancellationToken.Register(this.RequestStop);
            await this.OnStart();
            await this._stopRequested.Task;
            await this.OnStop();
        }
    }
}
