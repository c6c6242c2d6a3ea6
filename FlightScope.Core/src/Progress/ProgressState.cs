namespace FlightScope.Core.Progress;

/// <summary>Progress state of a tracked flight.</summary>
public enum ProgressState
{
    /// <summary>
    /// Where a tracked flight stands against its plan.
    /// </summary>
    Tracking,
    NoPlan,
    ShortPlan,
    ParkedOrigin,
    Arrived
}
