/*
 * Distances of a position projected onto one route segment.
 */
namespace FlightScope.Core.Progress;

public sealed record SegmentProjection(
    double AlongNm,
    double CrossNm,
    double LengthNm);
