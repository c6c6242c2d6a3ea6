namespace FlightScope.Core.Progress;

/// <summary>Temps en route depuis le premier mouvement utile.</summary>
public sealed record EnRoute(TimeSpan Duration, DateTimeOffset Since, bool Truncated);

/// <summary>Point du profil d'altitude prévu (X en NM, Y en pieds).</summary>
public sealed record ProfilePoint(double X, double Y);

/// <summary>Profil d'altitude prévu du plan.</summary>
public sealed record AltitudeProfile(
    IReadOnlyList<ProfilePoint> Points,
    double CruiseFt, double CruiseY, double MaxFt);

/// <summary>
/// Sommaire de progression — enrichissement pur de <see cref="ProgressState"/>.
/// </summary>
public sealed class ProgressSummary
{
    /// <summary>État de progression.</summary>
    public required ProgressState State { get; init; }

    /// <summary>Extrémités retenues du plan.</summary>
    public required PlanEndsResult Ends { get; init; }

    /// <summary>Temps en route. Null sans mouvement utile.</summary>
    public EnRoute? EnRoute { get; init; }

    /// <summary>Profil d'altitude prévu.</summary>
    public AltitudeProfile? Profile { get; init; }

    /// <summary>
    /// Avancement résolu sur l'axe départ → destination.
    /// </summary>
    public ProgressResult? Progress { get; init; }

    /// <summary>ETA de destination.</summary>
    public Eta? Eta { get; init; }

    /// <summary>Libellé de phase humaine (« En route »…).</summary>
    public string? Phase { get; init; }

    /// <summary>Distance ground cumulée du départ à la projection (NM).</summary>
    public double? FromStartNm { get; init; }

    /// <summary>Distance au départ plan le long du tracé (NM).</summary>
    public double? DistOriginNm { get; init; }

    /// <summary>Distance à la destination plan le long du tracé (NM).</summary>
    public double? DistDestNm { get; init; }

    /// <summary>
    /// Axe restant dans l'ordre de vol.
    /// </summary>
    public IReadOnlyList<Fix>? RemainingPath { get; init; }
}

/// <summary>One named point of the plan, in degrees.</summary>
public sealed record Fix(string Name, double Lat, double Lng);

/// <summary>Estimated arrival: the time of arrival and the time left until then.</summary>
public sealed record Eta(DateTimeOffset Arrival, TimeSpan Left);
