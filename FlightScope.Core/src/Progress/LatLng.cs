/*
 * Immutable latitude/longitude pair; as a record struct, equality compares both values.
 */
namespace FlightScope.Core.Progress;

public readonly record struct LatLng(double Lat, double Lng);
