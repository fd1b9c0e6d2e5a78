namespace PrirerenStd.SystemExt.Utils
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// A job an operator runs on demand, by name, with an optional parameter object (a form class whose properties
    /// carry the PrirerenStd.Form.Attributes); it reports its steps, and ends with Success, through the progress.
    /// </summary>
    public interface IExecutableTool
    {
        string Name { get; }

        string Description { get; }

        string Version { get; }

        Task Execute(IProgress<ExecutionProgress>? progress = null, CancellationToken cancellationToken = default, object? parameters = null);
    }
}
