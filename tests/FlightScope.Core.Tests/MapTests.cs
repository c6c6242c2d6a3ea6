/*
 * Checks MapController's layers: the basemap must come in Web Mercator metres without
 * antimeridian-crossing edges. A hand-written vector tile, built with Mvt, must decode into
 * diagram, detail and runway-end label layers. SetRoute must split a track by band and at the
 * antimeridian.
 */
using FlightScope.Core.Airports;
using FlightScope.Core.Map;
using Mapsui.Styles;
using static FlightScope.Core.Tests.Mvt;

namespace FlightScope.Core.Tests;

public class MapTests
{
    [Fact]
    public async Task LoadBasemapAsync_fills_land_lakes_and_borders_in_web_mercator()
    {
        var map = new MapController();

        // Each of the three basemap layers is checked for being non-empty, for being in metres and
        // for having no edges that cross the antimeridian.
        await map.LoadBasemapAsync();

        foreach (var layer in new[] { "Land", "Lakes", "Borders" })
        {
            var features = map.Features(layer);
            Assert.NotEmpty(features);
            // Metres, not degrees: some coordinate lies far beyond ±180.
            Assert.Contains(features, f => Math.Abs(f.Extent!.MaxX) > 1_000_000 || Math.Abs(f.Extent.MinX) > 1_000_000);
            // No ring or line crosses the antimeridian: such an edge would run across the whole map.
            var lines = features.SelectMany(f => NetTopologySuite.Geometries.Utilities.LinearComponentExtracter
                                                     .GetLines(((Mapsui.Nts.GeometryFeature)f).Geometry!));
            Assert.Empty(lines.SelectMany(l => l.Coordinates.Zip(l.Coordinates.Skip(1)))
                              .Where(e => Math.Abs(e.First.X - e.Second.X) > 20_037_509)); // half the world
        }
    }

    [Fact]
    public void A_decoded_runway_and_taxiway_draw_the_airport_diagram()
    {
        // The runway and the taxiway are parallel lines in tile units. The runway ref "10L/28R"
        // must yield one label for each end.
        var tile = Tile(Layer("aeroway",
            new Feature(Line, Paths(false, [(1000, 2000), (3000, 2000)]), ("class", "runway"), ("ref", "10L/28R")),
            new Feature(Line, Paths(false, [(1000, 2400), (3000, 2400)]), ("class", "taxiway"), ("ref", "A"))));
        var map = new MapController();

        map.SetDiagram(VectorTileAeroway.Decode(tile, 14, 2620, 6332));

        // The runway gives the three Diagram features and the taxiway the single DiagramDetail
        // feature.
        Assert.Equal(3, map.Features("Diagram").Count); // casing, pavement and centreline
        Assert.Single(map.Features("DiagramDetail"));
        var labels = map.Features("DiagramLabelsNear").SelectMany(f => f.Styles.OfType<LabelStyle>().Select(l => l.GetLabelText(f)));
        Assert.Contains("10L", labels);
        Assert.Contains("28R", labels);
        // Taxiways and gate symbols draw over the diagram's apron and terminal fills.
        var layers = map.Map.Layers.Select(l => l.Name).ToList();
        Assert.True(layers.IndexOf("DiagramDetail") > layers.IndexOf("Diagram"));
    }

    [Fact]
    public void SetRoute_splits_the_track_into_band_runs_and_at_the_antimeridian()
    {
        var map = new MapController();

        // Tuples are (lat, lon, band). Bands 0,0,1,1,2 give runs of 2, 3 and 2 points, because
        // each later run starts at the previous run's last point: 10-11, 11-12-13, 13-14.
        map.SetRoute([(0, 10, 0), (0, 11, 0), (0, 12, 1), (0, 13, 1), (0, 14, 2)], [(0, 10), (0, 14)]);
        Assert.Equal([2, 3, 2], map.Features("Route").Select(CountPoints));
        Assert.Single(map.Features("Plan"));

        map.SetRoute([(0, 170, 3), (0, 179, 3), (0, -179, 3), (0, -170, 3)], [(0, 179), (0, -179)]);
        // All four points share band 3, yet the run breaks between 179 and -179 into two runs of
        // 2.
        Assert.Equal([2, 2], map.Features("Route").Select(CountPoints));
        Assert.Empty(map.Features("Plan")); // one point each side of the antimeridian draws nothing

        static int CountPoints(Mapsui.IFeature f) => ((Mapsui.Nts.GeometryFeature)f).Geometry!.NumPoints;
    }
}
