namespace FlightScope.Core.Map;

/// <summary>One drawable basemap layer inside a tile.</summary>
public enum BasemapKind
{
    /// <summary>
    /// Kinds of basemap features a tile can yield.
    /// </summary>
    Residential,
    Wood,
    Park,
    Water,
    Waterway,
    Coast,
    Minor,
    Secondary,
    Major,
    Motorway,
    StateBorder,
    CountryBorder,
    /// <summary>Place labels.</summary>
    Place
}
