using System.Text.RegularExpressions;

namespace FlightScope.Core.Api;

public sealed record PlanFix(string Name, double Lat, double Lon);

// The flight plan's endpoints, resolved to coordinates. A missing position
// is repaired from the flattened waypoint list, matched by name.
public sealed record PlanEnds(PlanFix? Origin, PlanFix? Destination, bool OriginIsAirport, bool DestinationIsAirport);

// Pure helpers for a live flight's plan.
public static partial class PlanLogic
{
    // Airport identifiers are four characters starting with two letters;
    // "RW08" is a runway.
    [GeneratedRegex(@"^[A-Z][A-Z0-9]{3}$")]
    private static partial Regex AirportRe();

    /// <summary>
    /// A four-character code must also start with two letters and must not be a runway such as
    /// "RW08"; "K1AB" is rejected.
    /// </summary>
    public static bool IsAirport(string? n) =>
        n is not null && AirportRe().IsMatch(n) &&
        !Regex.IsMatch(n, @"^RW\d") && Regex.IsMatch(n, @"^[A-Z]{2}");

    /// <summary>
    /// A position of exactly 0,0 counts as missing, like a non-finite one.
    /// </summary>
    static bool Valid(GeoLocation? l) =>
        l is not null && (l.Latitude != 0 || l.Longitude != 0) &&
        double.IsFinite(l.Latitude) && double.IsFinite(l.Longitude);

    public static List<PlanFix> Fixes(FlightPlan plan)
    {
        var list = new List<PlanFix>();
        void Visit(IEnumerable<FlightPlanItem>? items)
        {
            if (items is null) return;
            foreach (var i in items)
            {
                // Only leaf items become fixes; a parent with children is replaced by them, and
                // its own position is ignored.
                if (i.Children is { Count: > 0 }) Visit(i.Children);
                else if (Valid(i.Location))
                    list.Add(new PlanFix(i.Identifier ?? i.Name ?? "",
                                         i.Location!.Latitude, i.Location.Longitude));
            }
        }
        Visit(plan.FlightPlanItems);
        return list;
    }

    // The first airport in the plan is the origin and the last airport after
    // it the destination; without airports the first and last entries are used.
    public static PlanEnds Ends(FlightPlan plan, List<PlanFix> fixes)
    {
        // Top-level items keep entries without a position, as NaN coordinates, so the airport
        // search sees every named entry; only positions of exactly 0,0 are dropped.
        var items = (plan.FlightPlanItems ?? [])
            .Select(i => (Name: i.Identifier ?? i.Name, i.Location))
            .Where(i => !string.IsNullOrEmpty(i.Name) && !(i.Location is { Latitude: 0, Longitude: 0 }))
            .Select(i => new PlanFix(i.Name!, i.Location?.Latitude ?? double.NaN, i.Location?.Longitude ?? double.NaN))
            .ToList();
        // Sources in order of preference: top-level items, then flattened fixes, then bare
        // waypoint names with no coordinates.
        var path = items.Count > 0 ? items
                 : fixes.Count > 0 ? fixes
                 : (plan.Waypoints ?? []).Select(n => new PlanFix(n, double.NaN, double.NaN)).ToList();
        int first = path.FindIndex(i => IsAirport(i.Name)), last = -1;
        // An airport found only at the last of several entries is the destination, not the origin.
        if (first > 0 && first == path.Count - 1) first = -1;
        // The search stops above the first airport, so the destination is never the origin entry;
        // with no airport at all the loop covers the whole path.
        for (int i = path.Count - 1; i > first && i >= 0; i--)
            if (IsAirport(path[i].Name)) { last = i; break; }
        PlanFix? Resolve(PlanFix? f)
        {
            if (f is null) return null;
            // A name without coordinates takes the position of the first fix with the same name;
            // if there is none it stays NaN.
            if (!double.IsFinite(f.Lat))
                return fixes.FirstOrDefault(x => x.Name == f.Name) ?? f;
            return f;
        }
        var o = Resolve(first >= 0 ? path[first] : path.FirstOrDefault());
        // A single-entry path with no airports has no destination instead of reusing the origin.
        var d = Resolve(last >= 0 ? path[last] : path.Count > 1 ? path[^1] : null);
        return new PlanEnds(o, d, first >= 0, last >= 0);
    }

    public static string PilotState(int s) => s switch
    {
        0 => "Active",
        1 => "Pilot away",
        2 => "Parked · pilot away",
        3 => "App in background",
        _ => "Live",
    };

    public static readonly IReadOnlyDictionary<int, string> AtcTypes = new Dictionary<int, string>
    {
        [0] = "Ground", [1] = "Tower", [2] = "Unicom", [3] = "Clearance", [4] = "Approach",
        [5] = "Departure", [6] = "Center", [7] = "ATIS", [8] = "Aircraft", [9] = "Recorded",
        [10] = "Unknown", [11] = "Unused",
    };
}
