using CommunityToolkit.Mvvm.ComponentModel;

namespace FlightScope.Core.ViewModels;

/// <summary>
/// One row of the "ATC at an airport" directory: an airport that has a controller
/// online, plus what they are currently covering there.
/// </summary>
public sealed class AtcAirport : ObservableObject
{
    /// <summary>
    /// Airport code shown on the row; init-only, so a row never changes after it is built and needs
    /// no change notifications.
    /// </summary>
    public string Airport { get; init; } = "";

    /// <summary>
    /// Map position in degrees, with latitude and longitude kept as separate values.
    /// </summary>
    public double Latitude { get; init; }
    public double Longitude { get; init; }

    /// <summary>The coverage the controller(s) have declared at this airport — "GND · DEL", or "ZJCH CTR".</summary>
    public string Types { get; init; } = "";

    /// <summary>Who is in the seat — one name, or several joined with " · " where several share it.</summary>
    public string Controllers { get; init; } = "";
}
