using FlightScope.Core.Map;

namespace FlightScope.Core.Tests;

public class MapTests
{
    [Fact]
    public async Task LoadBasemapAsync_fills_land_lakes_and_borders_in_web_mercator()
    {
        var map = new MapController();

        await map.LoadBasemapAsync();

        foreach (var layer in new[] { "Land", "Lakes", "Borders" })
        {
            var features = map.Features(layer);
            Assert.NotEmpty(features);
            // Metres, not degrees: some coordinate lies far beyond ±180.
            Assert.Contains(features, f => Math.Abs(f.Extent!.MaxX) > 1_000_000 || Math.Abs(f.Extent.MinX) > 1_000_000);
        }
    }
}
