namespace FlightScope.Core.Airports;

/// <summary>
/// One ATC controller row in the airport panel: controller type,
/// controller name, time online since, and the numeric type id.
/// </summary>
public sealed record AtcRow(
    string Type,
    string Controller,
    string Since,
    int TypeId);
