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

    static FlightState State(double lat, double lng, double speed, double vs = 0, double alt = 30000) => new(lat, lng, speed, vs, alt);

    [Fact]
    public void Summarize_tracks_a_flight_between_its_airports()
    {
        var s = FlightProgress.Summarize(State(36.0, -121.0, 450), Plan, [], -1, Now);

        Assert.Equal(ProgressState.Tracking, s.State);
        Assert.Equal("KSFO", s.Ends.Origin.Name);
        Assert.Equal("KLAX", s.Ends.Destination.Name);
        Assert.InRange(s.Progress!.Percent, 20, 60);
        Assert.Equal(s.Progress.TotalNm, s.Progress.FlownNm + s.Progress.RemainingNm, 6);
        Assert.Equal("WP2", s.Progress.NextFix!.Name);
        Assert.NotNull(s.Progress.NextFixNm);
        Assert.Equal(Now + s.Eta!.Left, s.Eta.Arrival);
        Assert.Equal("Cruise", s.Phase);
    }
}
