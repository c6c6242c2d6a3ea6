namespace FlightScope.Core.Progress;

/// <summary>Progress state of a tracked flight.</summary>
/// <remarks>
/// Where a tracked flight stands against its plan.
/// </remarks>
public enum ProgressState
{
    Tracking,
    NoPlan,
    ShortPlan,
    ParkedOrigin,
    Arrived
}
