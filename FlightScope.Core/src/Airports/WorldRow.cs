namespace FlightScope.Core.Airports;

/// <summary>
/// One airport row in the World tab. Carries the short ICAO, name,
/// inbound / outbound flight counts, ATC badge metadata, and the
/// airport latitude / longitude (nullable when not known).
/// </summary>
public sealed record WorldRow(
    string Icao,
    string Name,
    int Inbound,
    int Outbound,
    int AtcCount,
    string AtcTypes,
    double? Lat,
    double? Lon)
{
    /// <summary>Inbound + outbound combined.</summary>
    public int Total => Inbound + Outbound;

    /// <summary>Formatted visible inbound/outbound string.</summary>
    public string Counts => $"↓ {Inbound:N0}   ↑ {Outbound:N0}";

    /// <summary>ATC badge text (empty when no controller is online).</summary>
    public string AtcBadge => AtcCount > 0 ? AtcTypes : "";

    /// <summary>True when there's at least one ATC controller online.</summary>
    public bool HasAtc => AtcCount > 0;

    /// <summary>True when this airport is quiet (nothing inbound / outbound / ATC).</summary>
    public bool IsQuiet => Total == 0 && AtcCount == 0;

    /// <summary>Combined row opacity: quiet rows dim.</summary>
    public double RowOpacity => IsQuiet ? 0.45 : 1.0;
}
