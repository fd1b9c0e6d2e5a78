namespace PrirerenStdDatabase.Models
{
    /// <summary>
    /// Active: working; Warning: degraded but still usable; Inactive: not working.
    /// </summary>
    public enum LivenessState
    {
        Active,

        Warning,

        Inactive,
    }

    /// <summary>
    /// The health of a component, with a message saying why when it is not plainly active.
    /// </summary>
    public class LivenessResult
    {
        public LivenessState State { get; set; }

        public string? Message { get; set; }
    }
}

namespace PrirerenStdDatabase.Liveness
{
    using PrirerenStdDatabase.Models;

    /// <summary>
    /// A component that reports its health.
    /// </summary>
    public interface ILivenessCheckable
    {
        LivenessResult CheckLiveness();

        Task<LivenessResult> CheckLivenessAsync();
    }
}
