namespace FlightScope.Core.Map;

/// <summary>Base-map element kind.</summary>
/// <remarks>
/// Values are numbered by order; the road kinds from Motorway to Minor must stay adjacent
/// because classification filters them by range.
/// </remarks>
public enum BasemapKind
{
    Water, Coast, Residential, Park, Wood, Waterway,
    Motorway, Major, Secondary, Minor,
    CountryBorder, StateBorder, Place,
}
