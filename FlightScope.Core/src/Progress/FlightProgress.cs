/*
 * Computes where an aircraft is along a flight plan, how far it has to go, when it should arrive,
 * what phase it is in, and how its altitude has changed over time, all without holding any state.
 * FlattenPlan turns a plan tree into the ordered fix list that the other methods take. Summarize
 * ties the pieces together: PlanEnds finds the endpoints, the fixes are trimmed to that span, and
 * ComputeProgress projects the position onto each leg through ProjectOntoSegment and CumulativeNm.
 * FlightPhase, EstimateArrival and RemainingRoute then build on that result. Track history feeds
 * TimeEnRoute and BuildAltitudeProfile separately, and Summarize overwrites fields of the
 * ProgressResult it receives when the aircraft is parked at the origin or has arrived.
 */
using System.Globalization;

namespace FlightScope.Core.Progress;

using System;
using System.Collections.Generic;
using System.Linq;

/// Pure plan-progress / ETA engine.
public static partial class FlightProgress
{
    /// <summary>
    /// Mean Earth radius in NM; every angular distance in this class is turned into NM by
    /// multiplying by it, and NM back into angles by dividing by it.
    /// </summary>
    public const double EarthRadiusNm = 3440.065;
    /// <summary>
    /// Default cross-track limit: a chosen leg farther than this from the position marks the result
    /// OffRoute, which also suppresses the remaining-route line.
    /// </summary>
    public const double OffRouteNm = 30;
    /// <summary>
    /// TimeEnRoute reports the history as capped once the point count reaches this value.
    /// </summary>
    public const int HistoryCap = 5000;
    /// <summary>
    /// Plans whose cumulative length is below this give no progress; ComputeProgress returns null.
    /// </summary>
    public const double MinPlanNm = 1;
    /// <summary>
    /// Radius around the origin or destination that Summarize uses to decide ParkedOrigin and
    /// Arrived.
    /// </summary>
    public const double NearAirportNm = 5;

    private static double ToRad(double d) => d * Math.PI / 180;
    private static double ToDeg(double r) => r * 180 / Math.PI;

    /// Great-circle distance, nautical miles (haversine, mean earth radius in NM).
    public static double DistanceNm(double aLat, double aLng, double bLat, double bLng)
    {
        var dLat = ToRad(bLat - aLat);
        var dLng = ToRad(bLng - aLng);
        var s = Math.Pow(Math.Sin(dLat / 2), 2)
                + Math.Cos(ToRad(aLat)) * Math.Cos(ToRad(bLat)) * Math.Pow(Math.Sin(dLng / 2), 2);
        // Rounding can push the square root slightly above 1, which would make Asin return NaN, so
        // it is clamped. Two points one degree of latitude apart give 3440.065 × π/180 ≈ 60.04 NM.
        return 2 * EarthRadiusNm * Math.Asin(Math.Min(1, Math.Sqrt(s)));
    }

    /// Initial bearing in degrees True, 0..<360.
    public static double BearingDeg(double aLat, double aLng, double bLat, double bLng)
    {
        var y = Math.Sin(ToRad(bLng - aLng)) * Math.Cos(ToRad(bLat));
        var x = Math.Cos(ToRad(aLat)) * Math.Sin(ToRad(bLat))
                - Math.Sin(ToRad(aLat)) * Math.Cos(ToRad(bLat)) * Math.Cos(ToRad(bLng - aLng));
        // Atan2 yields −180..180; adding 360 and taking the remainder maps it into 0..<360, so −90
        // becomes 270.
        return (ToDeg(Math.Atan2(y, x)) + 360) % 360;
    }

    /// <summary>
    /// Sixteen names in clockwise order from north, each covering 22.5°; CompassPoint indexes into
    /// this array.
    /// </summary>
    private static readonly string[] Points16 =
    {
        "N","NNE","NE","ENE","E","ESE","SE","SSE","S","SSW","SW","WSW","W","WNW","NW","NNW",
    };

    public static double DistanceNm(LatLng a, LatLng b) => DistanceNm(a.Lat, a.Lng, b.Lat, b.Lng);
    public static double DistanceNm(LatLng a, Fix b) => DistanceNm(a.Lat, a.Lng, b.Lat, b.Lng);
    public static double DistanceNm(Fix a, Fix b) => DistanceNm(a.Lat, a.Lng, b.Lat, b.Lng);
    public static double BearingDeg(LatLng a, LatLng b) => BearingDeg(a.Lat, a.Lng, b.Lat, b.Lng);

    /// Initial bearing as a 16-point compass point (N, NNE, NE...), deg in [0,360).
    public static string CompassPoint(double deg)
    {
        // The double modulo also folds negative input (−10 becomes 350). The result is divided
        // into 22.5° sectors and rounded half away from zero, and the final % 16 wraps index 16
        // back to N. For example, 350 gives 15.56, which rounds to 16 and maps to "N"; 11.25 gives
        // exactly 0.5, which rounds to 1, "NNE".
        var n = ((int)Math.Round((deg % 360 + 360) % 360 / 22.5, MidpointRounding.AwayFromZero)) % 16;
        return Points16[n];
    }

    // --- Along-track projection (segment-aware, the source of true progress) ---
    public static SegmentProjection ProjectOntoSegment(LatLng p, Fix a, Fix b)
    {
        var segLen = DistanceNm(a, b);
        var aToP = DistanceNm(a.Lat, a.Lng, p.Lat, p.Lng);
        // A zero-length leg has no direction, so the point is treated as sitting at its start,
        // with its cross distance being the distance to a.
        if (segLen < 1e-6) return new SegmentProjection(0, aToP, 0);
        var brA = BearingDeg(a.Lat, a.Lng, p.Lat, p.Lng);
        var brAB = BearingDeg(a.Lat, a.Lng, b.Lat, b.Lng);
        // Spherical cross-track distance, signed by which side of the course the point lies on;
        // the clamp keeps Asin out of NaN, and the sign is dropped at return.
        var dXtd = Math.Asin(Math.Clamp(Math.Sin(aToP / EarthRadiusNm) * Math.Sin(ToRad(brA - brAB)), -1, 1)) * EarthRadiusNm;
        var cosXtd = Math.Cos(dXtd / EarthRadiusNm);
        // Along-track distance from the spherical cosine rule; Acos only gives a magnitude, so the
        // next line restores the sign when the point lies more than 90° off the leg's bearing,
        // that is, behind a.
        var along = Math.Acos(Math.Clamp(Math.Cos(aToP / EarthRadiusNm) / cosXtd, -1, 1)) * EarthRadiusNm;
        if (Math.Cos(ToRad(brA - brAB)) < 0) along = -along;
        // Points before the start or past the end are clamped to that endpoint, and their cross
        // distance becomes the straight distance to it, so legs are compared by true nearness
        // rather than by their extended great circles.
        if (along <= 0) return new SegmentProjection(0, aToP, segLen);
        if (along >= segLen) return new SegmentProjection(segLen,
                                      DistanceNm(b.Lat, b.Lng, p.Lat, p.Lng), segLen);
        return new SegmentProjection(along, Math.Abs(dXtd), segLen);
    }

    // --- Plan flattening ---

    /// Flatten a plan-tree FlightRoute.Items (airports, waypoints, airways,
    /// procedures) into an ordered lat/lng list. Skips 0,0 sentinels and
    /// consecutive duplicates.
    public static List<Fix> FlattenPlan(IEnumerable<FlightScope.Core.Api.FlightPlanItem> items)
    {
        var raw = new List<Fix>();
        void Walk(IEnumerable<FlightScope.Core.Api.FlightPlanItem>? list)
        {
            // A null item list or null Children is walked as empty.
            foreach (var it in list ?? Array.Empty<FlightScope.Core.Api.FlightPlanItem>())
            {
                var loc = it?.Location;
                // Non-finite coordinates and the exact 0,0 location are skipped; the item's
                // children are still walked.
                if (loc != null && double.IsFinite(loc.Latitude) && double.IsFinite(loc.Longitude)
                    && !(loc.Latitude == 0.0 && loc.Longitude == 0.0))
                {
                    // The fix name is the Identifier, falling back to Name, then to an empty
                    // string.
                    raw.Add(new Fix(
                        string.IsNullOrEmpty(it!.Identifier) ? (it.Name ?? "") : it.Identifier!,
                        loc.Latitude, loc.Longitude));
                }
                // Depth-first: a parent's own location is added before any of its children's,
                // keeping plan order.
                if (it?.Children is { } c) Walk(c);
            }
        }
        Walk(items);
        // Drops a fix only when its coordinates exactly equal the immediately preceding one; the
        // same point appearing again later is kept.
        return raw.Where((f, i) => i == 0
            || f.Lat != raw[i - 1].Lat || f.Lng != raw[i - 1].Lng).ToList();
    }

    // --- Airport endpoints ---

    [System.Text.RegularExpressions.GeneratedRegex("^[A-Z][A-Z0-9]{3}$")] private static partial System.Text.RegularExpressions.Regex IcaoRe();
    /// <summary>
    /// Runway names such as "RW27" also match the four-character pattern, so they are excluded
    /// here.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex("^RW\\d")] private static partial System.Text.RegularExpressions.Regex RunwayRe();

    /// True when the name is a 4-character ICAO airport (not a runway). Used to
    /// recognise plan airport endpoints (origin at the start, destination at the
    /// end). Names with spaces ("G LA M", "Northbound Pattern") never qualify.
    public static bool IsAirportIdent(string name)
    {
        // A null name becomes empty and fails the match; lowercase names never match.
        var n = name ?? "";
        return IcaoRe().IsMatch(n) && !RunwayRe().IsMatch(n);
    }

    /// Recognise the plan's origin/destination airports by scanning for ICAO
    /// names; falls back to the first/last fix when no name matches.
    public static PlanEndsResult PlanEnds(IReadOnlyList<Fix> fixes)
    {
        IReadOnlyList<Fix> safe = fixes ?? Array.Empty<Fix>();
        int originIndex = -1;
        for (int i = 0; i < safe.Count; i++)
        {
            if (IsAirportIdent(safe[i].Name)) { originIndex = i; break; }
        }
        // An airport found only at the last of several fixes is the destination, not the origin.
        if (originIndex > 0 && originIndex == safe.Count - 1) originIndex = -1;
        int destIndex = -1;
        // The search stops above originIndex, so a plan with a single airport before its last fix
        // gives an origin but no destination. The destination then falls back to the last fix,
        // and only when there are at least two fixes.
        for (int i = safe.Count - 1; i > originIndex && i >= 0; i--)
        {
            if (IsAirportIdent(safe[i].Name)) { destIndex = i; break; }
        }
        bool originIsAirport = originIndex >= 0;
        bool destinationIsAirport = destIndex >= 0;
        // For an empty list both indices are −1 and both fixes are null. For a single fix,
        // Destination is null but DestinationIndex is 0, which keeps Summarize's slice valid.
        return new PlanEndsResult(
            originIndex >= 0 ? safe[originIndex] : safe.Count > 0 ? safe[0] : null,
            destIndex >= 0 ? safe[destIndex] : safe.Count > 1 ? safe[safe.Count - 1] : null,
            originIndex >= 0 ? originIndex : safe.Count > 0 ? 0 : -1,
            destIndex >= 0 ? destIndex : safe.Count - 1,
            originIsAirport,
            destinationIsAirport);
    }

    // --- Compute ---

    /// Cumulative route distance (NM) at each fix.
    public static double[] CumulativeNm(IReadOnlyList<Fix> fixes)
    {
        // The array has at least one slot, so cum[^1] is 0 for an empty or one-fix list. Three
        // fixes 60 NM apart give [0, 60, 120].
        var cum = new double[Math.Max(1, fixes.Count)];
        for (int i = 1; i < fixes.Count; i++)
            cum[i] = cum[i - 1] + DistanceNm(fixes[i - 1], fixes[i]);
        return cum;
    }

    /// Where is the aircraft along the plan. Null when there is no position or
    /// no plan. Progress tracks the true along-track position.
    public static ProgressResult? ComputeProgress(IReadOnlyList<Fix> fixes, LatLng? position,
                                                  int hint = -1,
                                                  double offRouteNm = OffRouteNm)
    {
        if (fixes == null || fixes.Count < 2) return null;
        if (!position.HasValue) return null;
        LatLng p = position.GetValueOrDefault();
        if (!(double.IsFinite(p.Lat) && double.IsFinite(p.Lng))) return null;
        var cum = CumulativeNm(fixes);
        double total = cum[^1];
        // The negated comparison also rejects a NaN total.
        if (!(total >= MinPlanNm)) return null;

        // Nearest leg at or after the hint if within 15 NM of the global nearest, else the global nearest.
        (int seg, SegmentProjection proj)? best = null, near = null;
        // best tracks the nearest leg overall and near the nearest leg at or after hint. The
        // strict < keeps the earlier leg on ties.
        for (int i = 0; i < fixes.Count - 1; i++)
        {
            var pr = ProjectOntoSegment(p, fixes[i], fixes[i + 1]);
            if (best == null || pr.CrossNm < best.Value.proj.CrossNm) best = (i, pr);
            if (i >= hint) if (near == null || pr.CrossNm < near.Value.proj.CrossNm) near = (i, pr);
        }
        // A later leg wins if it lies within 15 NM of the global best. For example, a global best
        // of 2 NM on leg 1 and hint 3 with leg 3 at 10 NM gives 10 ≤ 17, so leg 3 is chosen; this
        // keeps crossing or returning routes from snapping back to an earlier leg.
        var chosen = (hint >= 0 && near != null && near.Value.proj.CrossNm <= best!.Value.proj.CrossNm + 15)
            ? near!.Value : best!.Value;

        // Flown distance is the cumulative distance at the leg's start plus the along-track
        // offset, clamped to 0..total.
        double flown = Math.Min(total, Math.Max(0, cum[chosen.seg] + chosen.proj.AlongNm));
        int fi = chosen.seg + 1;
        // Within 0.05 NM of a leg's end, the next fix moves to the one after, unless the leg
        // already ends at the final fix.
        if (chosen.proj.AlongNm >= chosen.proj.LengthNm - 0.05 && fi < fixes.Count - 1) fi++;
        var nextFix = fi < fixes.Count ? fixes[fi] : null;

        return new ProgressResult
        {
            Percent = Math.Clamp(flown / total * 100, 0, 100),
            FlownNm = flown,
            RemainingNm = Math.Max(0, total - flown),
            TotalNm = total,
            SegmentIndex = chosen.seg,
            CrossTrackNm = chosen.proj.CrossNm,
            OffRoute = chosen.proj.CrossNm > offRouteNm,
            NextFix = nextFix,
            NextFixNm = nextFix == null ? null : DistanceNm(p, nextFix),
            NextFixBearing = nextFix == null ? null : BearingDeg(p.Lat, p.Lng, nextFix.Lat, nextFix.Lng),
        };
    }

    /// The part of the plan still to fly (aircraft → rest of plan) for the orange
    /// remaining-route line. Null without fixes/position; empty when arrived.
    public static IReadOnlyList<Fix>? RemainingRoute(IReadOnlyList<Fix> fixes,
                                                     LatLng? position,
                                                     ProgressResult? progress)
    {
        // SegmentIndex refers to the same fix list progress was computed on, so callers must pass
        // that list; Summarize passes routeFrom to both.
        if (progress == null || progress.OffRoute || fixes == null
            || fixes.Count < 2 || !position.HasValue) return null;
        var p = position.GetValueOrDefault();
        // Skipping SegmentIndex + 1 keeps the current leg's end fix and everything after it.
        var tail = fixes.Skip(progress.SegmentIndex + 1).ToList();
        if (progress.RemainingNm <= 0.05 || tail.Count == 0) return Array.Empty<Fix>();
        // The aircraft's position is prepended as an unnamed fix so the line starts at the
        // aircraft.
        tail.Insert(0, new Fix("", p.Lat, p.Lng));
        return tail;
    }

    /// Flight phase from speed + vertical speed (+ distance to origin/dest), NOT
    /// a blind "Cruise" for everything that is not Take off/Climb.
    public static string FlightPhase(FlightState f, PhaseContext? ctx = null)
    {
        ctx ??= new PhaseContext();
        double speed = f.Speed, vs = f.VerticalSpeed, alt = f.Altitude;
        // Counts as landed-ish within 10 NM of the destination, unless 10 NM or less has been
        // flown; this stops a departure from being called Landed when the origin lies near the
        // destination.
        bool landedish = ctx.DistDestNm is { } dd && dd < 10
            && (ctx.FlownNm is not { } fl || fl > 10);
        bool nearOrigin = ctx.DistOriginNm is { } o && o < 10;
        // The checks run in order, so speed thresholds decide first: under 3 is parked or landed,
        // and under 40 is taxi or landed.
        if (speed < 3) return landedish ? "Landed" : "Parked";
        if (speed < 40) return landedish ? "Landed" : "Taxi";
        bool low = Math.Abs(vs) < 300;
        // Slow and roughly level is a landing roll near the destination, or a takeoff run near the
        // origin or when the origin is unknown; otherwise it falls through.
        if (speed < 110 && low)
        {
            if (landedish) return "Landed";
            if (nearOrigin || ctx.DistOriginNm == null) return "Takeoff";
        }
        if (vs > 300 && nearOrigin && alt < 6000) return "Takeoff";
        // Plan remaining distance is preferred over the straight distance to the destination.
        double? remain = ctx.RemainingNm ?? ctx.DistDestNm;
        // Within 35 remaining while descending faster than 200, or while below 6000, is Approach;
        // this is checked before the plain climb/descent rules.
        if (remain is { } rem && rem < 35 && (vs < -200 || alt < 6000)) return "Approach";
        if (vs > 300) return "Climb";
        if (vs < -300) return "Descent";
        return "Cruise";
    }

    /// ETA = distance remaining / ground speed (NM / kt = hours). Null when stopped.
    public static Eta? EstimateArrival(double remainingNm, double groundSpeedKts, DateTimeOffset now)
    {
        // The negated comparisons reject NaN as well. Below 50 kt no ETA is given. For example,
        // 300 NM at 450 kt gives 0.667 h, which is 40 minutes.
        if (!(remainingNm >= 0) || !(groundSpeedKts >= 50)) return null;
        var left = TimeSpan.FromHours(remainingNm / groundSpeedKts);
        return new Eta(now + left, left);
    }

    /// "h mm" with minutes rounded half away from zero. Empty for a non-finite /
    /// negative span so the label never renders "NaNh".
    public static string FormatDuration(TimeSpan t)
    {
        double total = t.TotalMilliseconds;
        if (!double.IsFinite(total) || total < 0) return "";
        // 90 min 30 s becomes 90.5, which rounds to 91 and prints "1h 31m"; 29 s rounds to 0 and
        // prints "<1m"; exactly 30 s rounds up to "1m".
        int mins = (int)Math.Round(total / 60_000, MidpointRounding.AwayFromZero);
        if (mins < 1) return "<1m";
        int h = mins / 60;
        return h <= 0 ? $"{mins}m" : $"{h}h {mins % 60:00}m";
    }

    // --- Time/altitude profile ---

    private static DateTimeOffset? ParseDate(string? v)
    {
        if (string.IsNullOrEmpty(v)) return null;
        // Dates may use a space between date and time; map it to the ISO form.
        if (DateTimeOffset.TryParse(v.Replace(' ', 'T'),
                                    CultureInfo.InvariantCulture,
                                    DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal,
                                    out var d)) return d;
        return null;
    }

    public static EnRoute? TimeEnRoute(IReadOnlyList<TrackPoint> points, DateTimeOffset now, int cap = HistoryCap)
    {
        if (points == null || points.Count == 0) return null;
        // Points whose date fails to parse are dropped, and the rest are sorted by time.
        var dated = points.Select(p => (p, d: ParseDate(p.Date)))
                          .Where(x => x.d != null)
                          .OrderBy(x => x.d)
                          .ToList();
        if (dated.Count == 0) return null;
        // The first point faster than 40 kt is taken as the start of the flight; if there is none,
        // the earliest dated point is used. A default tuple has a null p.
        var startP = dated.FirstOrDefault(x => x.p.GroundSpeed > 40);
        if (startP.p == null) startP = dated[0];
        var enroute = now - startP.d!.Value;
        // A start that is not before now gives no en-route time.
        if (enroute <= TimeSpan.Zero) return null;
        // The capped flag counts every point, including those without a usable date.
        return new EnRoute(enroute, startP.d!.Value, points.Count >= cap);
    }

    public static AltitudeProfile? BuildAltitudeProfile(IReadOnlyList<TrackPoint> points, int samples = 80)
    {
        var dated = (points ?? Array.Empty<TrackPoint>())
            .Select(p => (d: ParseDate(p.Date), alt: p.Altitude))
            .Where(x => x.d != null && double.IsFinite(x.alt))
            .OrderBy(x => x.d)
            .ToList();
        if (dated.Count < 2) return null;
        var t0 = dated[0].d!.Value;
        double span = (dated[^1].d!.Value - t0).TotalMilliseconds;
        // A zero time span would divide by zero; using 1 puts every point at x = 0 instead.
        if (span == 0) span = 1;
        // With 400 points and 80 samples, the step is 5, giving indices 0..395 (80 points). Since
        // 399 % 5 ≠ 0, the last point is appended as well, for 81 in total.
        int step = Math.Max(1, dated.Count / samples);
        var ds = new List<(DateTimeOffset? d, double alt)>();
        for (int i = 0; i < dated.Count; i += step) ds.Add(dated[i]);
        if ((dated.Count - 1) % step != 0) ds.Add(dated[^1]);

        double maxAlt = dated.Max(p => p.alt);
        var bins = new Dictionary<double, int>();
        var ordered = new List<double>();
        foreach (var s in dated)
        {
            // Only altitudes within 2000 of the maximum can vote for cruise altitude, so climb and
            // descent samples are ignored.
            if (s.alt < maxAlt - 2000) continue;
            // Rounds to the nearest 1000: 35,400 becomes 35,000 and 35,500 becomes 36,000.
            double k = Math.Round(s.alt / 1000, MidpointRounding.AwayFromZero) * 1000;
            if (!bins.ContainsKey(k)) { bins[k] = 0; ordered.Add(k); }
            bins[k]++;
        }
        double cruiseAlt = 0;
        int best = -1;
        // The most populated bin wins; on a tie the bin first reached in time order is kept,
        // because of the strict >.
        foreach (var k in ordered)
            if (bins[k] > best) { best = bins[k]; cruiseAlt = k; }

        // Dividing by at least 1000 keeps very low flights from being scaled up to fill the chart.
        // x is the fraction of elapsed time and y the altitude fraction, with negative altitudes
        // clamped to 0.
        double top = Math.Max(maxAlt, 1000);
        var pts = ds.Select(p => new ProfilePoint(
                                      (p.d!.Value - t0).TotalMilliseconds / span,
                                      Math.Max(0, p.alt) / top))
                    .ToList();
        return new AltitudeProfile(pts, cruiseAlt, cruiseAlt / top, maxAlt);
    }

    // --- Public entry: compose the live surface the UI binds. ---

    public static ProgressSummary Summarize(FlightState? flight,
                                           IReadOnlyList<Fix>? fixes,
                                           IReadOnlyList<TrackPoint>? route,
                                           int hint,
                                           DateTimeOffset now)
    {
        // A missing flight or a non-finite latitude means there is no position.
        LatLng? position = flight is null || !double.IsFinite(flight.Latitude)
            ? null
            : new LatLng(flight.Latitude, flight.Longitude);
        // Speed is 0 when there is no flight, which keeps ETA and the parked/arrived checks off.
        double speed = flight?.Speed ?? 0;
        var ends = PlanEnds(fixes ?? Array.Empty<Fix>());
        // Both history methods accept a null route.
        var enRoute = TimeEnRoute(route!, now, HistoryCap);
        var profile = BuildAltitudeProfile(route!, 80);

        // No plan or no position: report the distance from the start of the track instead.
        if (fixes == null || fixes.Count == 0 || position == null)
        {
            // Straight distance from the first track point with a finite latitude to the aircraft;
            // without a position it is measured to 0,0 but then discarded below.
            double? fromStart = route?.FirstOrDefault(p => double.IsFinite(p.Latitude)) is { } p0
                ? DistanceNm(p0.Latitude, p0.Longitude,
                             position?.Lat ?? 0, position?.Lng ?? 0) : null;
            return new ProgressSummary
            {
                State = ProgressState.NoPlan,
                Ends = ends,
                EnRoute = enRoute,
                Profile = profile,
                FromStartNm = position != null ? fromStart : null,
                Phase = flight != null ? FlightPhase(flight) : null,
            };
        }

        string phase; double? distOrigin = null, distDest = null;
        if (position != null)
        {
            if (ends.Origin != null) distOrigin = DistanceNm(position.Value, ends.Origin);
            if (ends.Destination != null) distDest = DistanceNm(position.Value, ends.Destination);
        }

        // An OriginIndex of −1 is clamped to 0. DestinationIndex is never below the origin here,
        // so the slice runs from origin to destination inclusive: origin 1 and destination 5
        // select fixes 1 through 5.
        int fromIdx = Math.Max(0, ends.OriginIndex);
        var routeFrom = fixes.Skip(fromIdx).Take(ends.DestinationIndex + 1 - fromIdx).ToList();
        // The hint counts legs within routeFrom, not within the full fix list.
        ProgressResult? prog = ComputeProgress(routeFrom, position, hint, OffRouteNm);

        // Null here means fewer than two fixes, a plan shorter than MinPlanNm, or a non-finite
        // longitude, since only latitude was checked above. A non-null position implies flight is
        // non-null.
        if (prog == null)
        {
            phase = FlightPhase(flight!, new PhaseContext(distOrigin, distDest));
            return new ProgressSummary
            {
                State = ProgressState.ShortPlan,
                Ends = ends,
                EnRoute = enRoute,
                Profile = profile,
                Phase = phase,
                DistDestNm = distDest,
            };
        }

        phase = FlightPhase(flight!, new PhaseContext(distOrigin, distDest,
                                                      prog.FlownNm, prog.RemainingNm));

        var state = ProgressState.Tracking;
        // ParkedOrigin is checked first: slow, within 5 NM of the origin and under 7 NM flown
        // resets progress to zero, overwriting fields of prog.
        if (speed < 40 && distOrigin is { } o && o < NearAirportNm && prog.FlownNm < 7)
        {
            state = ProgressState.ParkedOrigin;
            prog.Percent = 0; prog.FlownNm = 0; prog.RemainingNm = prog.TotalNm;
        }
        else if (ends.DestinationIsAirport && distDest is { } d && d < NearAirportNm && speed < 40)
        {
            state = ProgressState.Arrived;
            prog.Percent = 100; prog.FlownNm = prog.TotalNm; prog.RemainingNm = 0;
        }

        // ETA is only given while tracking, using the flight's speed as ground speed.
        Eta? eta = state == ProgressState.Tracking
            ? EstimateArrival(prog.RemainingNm, speed, now) : null;
        // Parked at origin draws no remaining line, and arrived draws an empty one; otherwise
        // RemainingRoute decides, returning null when off route.
        IReadOnlyList<Fix>? remainingPath = state switch
        {
            ProgressState.ParkedOrigin => null,
            ProgressState.Arrived => Array.Empty<Fix>(),
            _ => RemainingRoute(routeFrom, position, prog),
        };

        return new ProgressSummary
        {
            State = state,
            Ends = ends,
            EnRoute = enRoute,
            Profile = profile,
            Progress = prog,
            Eta = eta,
            Phase = phase,
            DistOriginNm = distOrigin,
            DistDestNm = distDest,
            RemainingPath = remainingPath,
        };
    }
}
