/*
 * Tests FlightProgress's pure functions against a fixed clock and a four-fix plan from KSFO to
 * KLAX. Summarize takes a state, a plan and a track and returns a ProgressState with ends,
 * progress, ETA, phase and remaining path. PlanEnds, ComputeProgress, FlightPhase,
 * EstimateArrival, FormatDuration, TimeEnRoute and BuildAltitudeProfile are each checked with
 * hand-made inputs.
 */
using FlightScope.Core.Progress;

namespace FlightScope.Core.Tests;

public class ProgressTests
{
    static readonly DateTimeOffset Now = new(2026, 8, 1, 12, 0, 0, TimeSpan.Zero);

    // KSFO → two waypoints → KLAX, roughly 300 nm along the coast.
    static readonly Fix[] Plan =
    [
        new("KSFO", 37.62, -122.38), new("WP1", 36.5, -121.5), new("WP2", 35.0, -120.0), new("KLAX", 33.94, -118.41),
    ];

    /// <summary>
    /// The arguments are lat, lng, speed, vertical speed and altitude; by default the flight is
    /// level at 30000 ft.
    /// </summary>
    static FlightState State(double lat, double lng, double speed, double vs = 0, double alt = 30000) => new(lat, lng, speed, vs, alt);

    /// <summary>
    /// Every point sits at KSFO's position and is stamped minutesAgo before Now, as text without an
    /// offset.
    /// </summary>
    static TrackPoint Point(double speed, int minutesAgo, double alt = 0) =>
        new(37.62, -122.38, alt, speed, Now.AddMinutes(-minutesAgo).ToString("yyyy-MM-dd HH:mm:ss"));

    [Fact]
    public void Summarize_tracks_a_flight_between_its_airports()
    {
        // At 36° N, 121° W the flight lies between WP1 and WP2, so WP2 is the next fix.
        var s = FlightProgress.Summarize(State(36.0, -121.0, 450), Plan, [], -1, Now);

        Assert.Equal(ProgressState.Tracking, s.State);
        Assert.Equal("KSFO", s.Ends.Origin.Name);
        Assert.Equal("KLAX", s.Ends.Destination.Name);
        Assert.InRange(s.Progress!.Percent, 20, 60);
        // Flown plus remaining must equal the total to six decimal places.
        Assert.Equal(s.Progress.TotalNm, s.Progress.FlownNm + s.Progress.RemainingNm, 6);
        Assert.Equal("WP2", s.Progress.NextFix!.Name);
        Assert.NotNull(s.Progress.NextFixNm);
        Assert.Equal(Now + s.Eta!.Left, s.Eta.Arrival);
        Assert.Equal("Cruise", s.Phase);
        // WP2 sits at index 1, so the remaining path opens with one point before the next fix.
        Assert.Equal("WP2", s.RemainingPath![1].Name);

        // A plan that starts at a waypoint and whose only airport is its destination.
        var fromWaypoint = FlightProgress.Summarize(State(36.0, -121.0, 450), Plan[1..], [], -1, Now);
        Assert.Equal((ProgressState.Tracking, "WP1", "KLAX"), (fromWaypoint.State, fromWaypoint.Ends.Origin.Name, fromWaypoint.Ends.Destination.Name));
    }

    [Fact]
    public void Summarize_without_a_plan_measures_from_the_start_of_the_track()
    {
        var s = FlightProgress.Summarize(State(37.62, -121.38, 200), [], [Point(0, 30)], -1, Now);

        Assert.Equal(ProgressState.NoPlan, s.State);
        Assert.Null(s.Progress);
        Assert.InRange(s.FromStartNm!.Value, 47, 48); // one degree of longitude at 37.6° N
    }

    [Fact]
    public void Summarize_calls_a_plan_under_one_mile_short()
    {
        // The two fixes are 0.001° apart, well under a mile, so there is no progress, though the
        // destination distance is still given.
        var s = FlightProgress.Summarize(State(37.0, -122.0, 200), [new("KSFO", 37.62, -122.38), new("KSFX", 37.621, -122.38)], [], -1, Now);

        Assert.Equal(ProgressState.ShortPlan, s.State);
        Assert.Null(s.Progress);
        Assert.NotNull(s.DistDestNm);
    }

    [Fact]
    public void Summarize_holds_a_parked_flight_at_zero_and_an_arrived_one_at_full()
    {
        // At speed 0, 0.01° from KSFO, the flight counts as parked: 0 percent, the whole total
        // remaining, and no ETA or path.
        var parked = FlightProgress.Summarize(State(37.62, -122.37, 0), Plan, [], -1, Now);
        Assert.Equal(ProgressState.ParkedOrigin, parked.State);
        Assert.Equal((0, parked.Progress!.TotalNm), (parked.Progress.Percent, parked.Progress.RemainingNm));
        Assert.Null(parked.Eta);
        Assert.Null(parked.RemainingPath);

        // At 10 kt next to KLAX the flight counts as arrived: 100 percent, nothing remaining, and
        // an empty path.
        var arrived = FlightProgress.Summarize(State(33.95, -118.42, 10), Plan, [], -1, Now);
        Assert.Equal(ProgressState.Arrived, arrived.State);
        Assert.Equal((100, 0), (arrived.Progress!.Percent, arrived.Progress.RemainingNm));
        Assert.Null(arrived.Eta);
        Assert.Empty(arrived.RemainingPath!);
    }

    [Fact]
    public void ComputeProgress_keeps_the_hinted_leg_where_the_route_doubles_back()
    {
        // Out east along 10° N, then back west a little to the north of it.
        Fix[] route = [new("A", 10, 0), new("B", 10, 2), new("C", 10.05, 0)];
        var position = new LatLng(10.005, 1);

        // The global pick is leg A-B, about 0.3 nm away, against about 1.2 nm to B-C. With hint 1
        // it keeps B-C, so flown counts all of A-B (~118 nm) plus about 59 nm more, against
        // roughly 59 nm for the global pick.
        var global = FlightProgress.ComputeProgress(route, position)!;
        var hinted = FlightProgress.ComputeProgress(route, position, hint: 1)!;

        Assert.Equal((0, "B"), (global.SegmentIndex, global.NextFix!.Name));
        Assert.Equal((1, "C"), (hinted.SegmentIndex, hinted.NextFix!.Name));
        Assert.True(hinted.FlownNm > global.FlownNm + 100);
    }

    [Fact]
    public void PlanEnds_takes_the_outer_airports_or_else_the_first_and_last_fixes()
    {
        // The runway fixes at both ends are skipped. Indices 1 and 4 refer to KSFO and KLAX in
        // this six-fix list.
        var ends = FlightProgress.PlanEnds([new("RW28L", 37.6, -122.4), .. Plan, new("RW25R", 33.9, -118.4)]);
        Assert.Equal(("KSFO", "KLAX", 1, 4), (ends.Origin.Name, ends.Destination.Name, ends.OriginIndex, ends.DestinationIndex));
        Assert.True(ends.OriginIsAirport && ends.DestinationIsAirport);

        var fixes = FlightProgress.PlanEnds([new("WP1", 1, 1), new("WP2", 2, 2), new("WP3", 3, 3)]);
        Assert.Equal(("WP1", "WP3"), (fixes.Origin.Name, fixes.Destination.Name));
        Assert.False(fixes.OriginIsAirport || fixes.DestinationIsAirport);

        // A single fix yields no destination.
        Assert.Null(FlightProgress.PlanEnds([new("WP1", 1, 1)]).Destination);
    }

    [Theory]
    [InlineData(20, 0, 100, null, 2.0, 100.0, null, "Landed")]
    [InlineData(20, 0, 100, null, 2.0, 5.0, null, "Taxi")]
    [InlineData(80, 0, 100, 1.0, 200.0, null, null, "Takeoff")]
    [InlineData(160, 1500, 3000, 4.0, 200.0, null, null, "Takeoff")]
    [InlineData(200, -800, 8000, null, null, null, 20.0, "Approach")]
    [InlineData(250, 1500, 10000, null, null, null, 200.0, "Climb")]
    [InlineData(300, -1500, 20000, null, null, null, 100.0, "Descent")]
    [InlineData(450, 0, 35000, null, null, null, 300.0, "Cruise")]
    public void FlightPhase_follows_speed_climb_and_distances(double speed, double vs, double alt,
        double? origin, double? dest, double? flown, double? remaining, string phase) =>
        Assert.Equal(phase, FlightProgress.FlightPhase(State(0, 0, speed, vs, alt), new PhaseContext(origin, dest, flown, remaining)));

    [Fact]
    public void EstimateArrival_needs_50_knots()
    {
        // Below 50 kt there is no estimate; 100 nm at 200 kt leaves 30 minutes.
        Assert.Null(FlightProgress.EstimateArrival(100, 49, Now));
        Assert.Equal(TimeSpan.FromMinutes(30), FlightProgress.EstimateArrival(100, 200, Now)!.Left);
    }

    [Fact]
    public void FormatDuration_rounds_minutes_before_splitting_hours()
    {
        // 59.6 minutes rounds to 60 first, giving "1h 00m". Under a minute shows "<1m", and a
        // negative span gives "".
        Assert.Equal("1h 00m", FlightProgress.FormatDuration(TimeSpan.FromMinutes(59.6)));
        Assert.Equal("45m", FlightProgress.FormatDuration(TimeSpan.FromMinutes(45)));
        Assert.Equal("<1m", FlightProgress.FormatDuration(TimeSpan.FromSeconds(20)));
        Assert.Equal("", FlightProgress.FormatDuration(TimeSpan.FromMinutes(-1)));
    }

    [Fact]
    public void TimeEnRoute_starts_at_the_first_point_over_40_knots()
    {
        // Points are out of time order: 60 kt 40 min ago, 0 kt 60 min ago, 30 kt 50 min ago, 400
        // kt now. The earliest point over 40 kt is the one 40 minutes ago.
        TrackPoint[] track = [Point(60, 40), Point(0, 60), Point(30, 50), Point(400, 0)];

        var enRoute = FlightProgress.TimeEnRoute(track, Now)!;

        Assert.Equal(TimeSpan.FromMinutes(40), enRoute.Duration);
        Assert.Equal(Now.AddMinutes(-40), enRoute.Since);
        Assert.False(enRoute.Truncated);
        // A cap equal to the four points marks the result truncated.
        Assert.True(FlightProgress.TimeEnRoute(track, Now, cap: 4)!.Truncated);
    }

    [Fact]
    public void BuildAltitudeProfile_takes_the_busiest_bin_near_the_peak_as_cruise()
    {
        int[] altitudes = [0, 10000, 34900, 35100, 35000, 35000, 33100, 0];
        // Points are 10 minutes apart, from 70 minutes ago up to Now, all at 400 kt.
        var track = altitudes.Select((a, i) => Point(400, 70 - i * 10, a)).ToList();

        var profile = FlightProgress.BuildAltitudeProfile(track)!;

        // The peak is 35100 ft. The readings 34900, 35100, 35000 and 35000 cluster near it while
        // 33100 is left out, and cruise is 35000. CruiseY is cruise over max, and X runs from 0 at
        // the first point to 1 at the last.
        Assert.Equal(35000, profile.CruiseFt);
        Assert.Equal(35100, profile.MaxFt);
        Assert.Equal(35000 / 35100.0, profile.CruiseY, 9);
        Assert.Equal(8, profile.Points.Count);
        Assert.Equal((0, 0), (profile.Points[0].X, profile.Points[0].Y));
        Assert.Equal(1, profile.Points[^1].X);
    }
}
