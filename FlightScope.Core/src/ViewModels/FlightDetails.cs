/*
 * Holds the pre-formatted display state for the currently selected flight, with no logic of its
 * own. Each [ObservableProperty] partial property gets a generated implementation that raises
 * change notifications, so bound views refresh whenever other code assigns a value. The initial
 * values act as placeholders: "—" for telemetry and progress figures and "…" for summary figures.
 * The progress section also starts in a loading state.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using FlightScope.Core.Progress;

namespace FlightScope.Core.ViewModels;

/// <summary>
/// Details-panel state: picture card (pilot + aircraft), live telemetry and the at-a-glance
/// flight summary. All display strings are pre-formatted.
/// </summary>
public sealed partial class FlightDetails : ObservableObject
{
    /// <summary>
    /// While false, the remaining values may still hold placeholders or data from an earlier
    /// flight, since nothing here resets them.
    /// </summary>
    [ObservableProperty] public partial bool HasSelection { get; set; }
    [ObservableProperty] public partial string Callsign { get; set; } = "";
    [ObservableProperty] public partial string Pilot { get; set; } = "";
    [ObservableProperty] public partial string AircraftName { get; set; } = "";
    [ObservableProperty] public partial string LiveryName { get; set; } = "";
    /// <summary>
    /// Telemetry strings start as "—" and show that until real readings are assigned.
    /// </summary>
    [ObservableProperty] public partial string Altitude { get; set; } = "—";
    [ObservableProperty] public partial string Speed { get; set; } = "—";
    [ObservableProperty] public partial string Heading { get; set; } = "—";
    [ObservableProperty] public partial string VerticalSpeed { get; set; } = "—";
    [ObservableProperty] public partial string PilotState { get; set; } = "";
    [ObservableProperty] public partial bool PilotActive { get; set; }
    [ObservableProperty] public partial string LastReport { get; set; } = "";
    /// <summary>
    /// Summary figures start as "…", a different placeholder from the "—" used for telemetry.
    /// </summary>
    [ObservableProperty] public partial string Grade { get; set; } = "…";
    [ObservableProperty] public partial string Xp { get; set; } = "…";
    [ObservableProperty] public partial string Violations { get; set; } = "…";
    [ObservableProperty] public partial string Landings { get; set; } = "…";
    /// <summary>
    /// The origin and destination captions are separate properties from their values, so the
    /// captions can change without touching the values.
    /// </summary>
    [ObservableProperty] public partial string OriginLabel { get; set; } = "From";
    [ObservableProperty] public partial string Origin { get; set; } = "…";
    [ObservableProperty] public partial string DestinationLabel { get; set; } = "To";
    [ObservableProperty] public partial string Destination { get; set; } = "…";
    [ObservableProperty] public partial string RouteNote { get; set; } = "";
    [ObservableProperty] public partial string VirtualOrganization { get; set; } = "";

    // Flight-progress bar
    [ObservableProperty] public partial bool ProgressLoading { get; set; } = true;
    /// <summary>
    /// Starts false, so no progress bar shows until other code sets it.
    /// </summary>
    [ObservableProperty] public partial bool HasProgressBar { get; set; }
    [ObservableProperty] public partial double ProgressPercent { get; set; }
    [ObservableProperty] public partial string ProgressOrigin { get; set; } = "";
    [ObservableProperty] public partial string ProgressDestination { get; set; } = "";
    [ObservableProperty] public partial string Phase { get; set; } = "";
    [ObservableProperty] public partial string ProgressSummary { get; set; } = "Loading flight progress…";
    [ObservableProperty] public partial string Flown { get; set; } = "—";
    [ObservableProperty] public partial string Remaining { get; set; } = "—";
    [ObservableProperty] public partial string Eta { get; set; } = "—";
    [ObservableProperty] public partial string EnRoute { get; set; } = "—";
    [ObservableProperty] public partial string NextFix { get; set; } = "—";
    [ObservableProperty] public partial string ProgressNotice { get; set; } = "";
    [ObservableProperty] public partial string CruiseText { get; set; } = "";
    /// <summary>
    /// Nullable and unset by default, so views bound to it must handle a missing profile.
    /// </summary>
    [ObservableProperty] public partial AltitudeProfile? Profile { get; set; }
}
