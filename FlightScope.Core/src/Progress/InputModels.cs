namespace FlightScope.Core.Progress;

/// <summary>One lat/lon reading from the flight feed.</summary>
public sealed record TrackPoint(
    double Latitude,
    double Longitude,
    double Altitude,
    double GroundSpeed,
    string Date);

/// <summary>
/// Current position, speeds and altitude of the aircraft.
/// </summary>
public sealed record FlightState(
    double Latitude,
    double Longitude,
    double Speed,
    double VerticalSpeed,
    double Altitude);

/// <summary>
/// Optional distance inputs for terminal phase classification.
/// </summary>
public sealed record PhaseContext(
    double? DistOriginNm   = null,
    double? DistDestNm     = null,
    double? FlownNm        = null,
    double? RemainingNm    = null);
