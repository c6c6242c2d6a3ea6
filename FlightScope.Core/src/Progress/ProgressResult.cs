/*
 * Distance-based flight progress along a route, with segment, cross-track and next-fix details.
 */
namespace FlightScope.Core.Progress;

/// <summary>
/// Progress of a flight along its route.
/// </summary>
public sealed class ProgressResult
{
    /// <summary>
    /// Percent and the flown/remaining distances have public setters and can change after
    /// construction; the other properties are init-only.
    /// </summary>
    public double Percent       { get; set; }
    public double FlownNm       { get; set; }
    public double RemainingNm   { get; set; }
    public double TotalNm       { get; init; }

    public int    SegmentIndex  { get; init; }
    public double CrossTrackNm  { get; init; }
    public bool   OffRoute      { get; init; }

    public Fix?   NextFix       { get; init; }
    public double? NextFixNm    { get; init; }
    public double? NextFixBearing { get; init; }
}
