using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using FlightScope.Core.Airports;

namespace FlightScope.Core.ViewModels;

/// <summary>
/// Bindable data shape for the airport-details view. The view reads
/// <see cref="Atc"/>, <see cref="Inbound"/>, <see cref="Outbound"/>,
/// and the scalar fields directly. Empty collections + placeholder
/// strings are valid initialised state.
/// </summary>
/// <remarks>
/// Each <see cref="ObservablePropertyAttribute"/> property raises
/// <c>PropertyChanging</c> / <c>PropertyChanged</c> notifications so
/// bindings update reactively without any subscription wiring.
/// </remarks>
public sealed partial class AirportDetails : ObservableObject
{
    /// <summary>
    /// Starts false, so a fresh instance reports no airport even though every text field already
    /// holds its default.
    /// </summary>
    [ObservableProperty] public partial bool HasAirport { get; set; }

    /// <summary>
    /// Identity fields start empty rather than as a dash placeholder, unlike the detail fields
    /// below.
    /// </summary>
    [ObservableProperty] public partial string Icao { get; set; } = "";
    [ObservableProperty] public partial string Iata { get; set; } = "";
    [ObservableProperty] public partial string Name { get; set; } = "";
    [ObservableProperty] public partial string Location { get; set; } = "";

    /// <summary>
    /// These detail fields default to a dash so the view shows a placeholder before any value is
    /// set.
    /// </summary>
    [ObservableProperty] public partial string Elevation { get; set; } = "—";
    [ObservableProperty] public partial string Coordinates { get; set; } = "—";
    [ObservableProperty] public partial string Timezone { get; set; } = "—";
    [ObservableProperty] public partial string Features { get; set; } = "";
    [ObservableProperty] public partial string Frequencies { get; set; } = "—";
    /// <summary>
    /// Counts are strings, not numbers, and start as "0"; they are independent of the Inbound and
    /// Outbound collections and are not updated when those change.
    /// </summary>
    [ObservableProperty] public partial string InboundCount { get; set; } = "0";
    [ObservableProperty] public partial string OutboundCount { get; set; } = "0";

    [ObservableProperty] public partial string AtcSummary { get; set; } = "";
    [ObservableProperty] public partial string Atis { get; set; } = "";
    [ObservableProperty] public partial string Note { get; set; } = "";

    [ObservableProperty] public partial string InboundHeader { get; set; } = "Inbound";
    [ObservableProperty] public partial string OutboundHeader { get; set; } = "Outbound";

    /// <summary>Live ATC rows.</summary>
    public ObservableCollection<AtcRow> Atc { get; } = new();

    /// <summary>Inbound traffic.</summary>
    public ObservableCollection<TrafficItem> Inbound { get; } = new();

    /// <summary>Outbound traffic.</summary>
    public ObservableCollection<TrafficItem> Outbound { get; } = new();
}
