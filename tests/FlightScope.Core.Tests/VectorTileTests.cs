/*
 * Builds small vector tiles in memory with the Mvt helpers and checks what the aeroway and basemap
 * decoders keep, drop and convert. The aeroway test also checks tile-unit to latitude and
 * longitude conversion and its inverse, TileFor.
 */
using FlightScope.Core.Airports;
using FlightScope.Core.Map;
using MultiLineString = NetTopologySuite.Geometries.MultiLineString;
using static FlightScope.Core.Tests.Mvt;

namespace FlightScope.Core.Tests;

public class VectorTileTests
{
    // A clockwise square in tile units (y grows down): an exterior ring.
    static (int X, int Y)[] Square(int x, int y, int size) => [(x, y), (x + size, y), (x + size, y + size), (x, y + size)];

    [Fact]
    public void Aeroway_decodes_each_kind_and_keeps_only_buildings_by_a_gate()
    {
        // The fence feature and the building at (3500, 3500) are expected to be dropped. The
        // building at (2010, 1010) lies just beside the gate dot at (2000, 1000).
        var tile = Tile(
            Layer("aeroway",
                new Feature(Line, Paths(false, [(100, 2000), (3000, 2000)]), ("class", "runway"), ("ref", "10/28")),
                new Feature(Polygon, Paths(true, Square(100, 1900, 200)), ("class", "runway")),
                new Feature(Line, Paths(false, [(100, 2400), (3000, 2400)]), ("class", "taxiway"), ("ref", "B")),
                new Feature(Polygon, Paths(true, Square(500, 500, 400)), ("class", "apron")),
                new Feature(Point, Dot(2000, 1000), ("class", "gate"), ("ref", "12")),
                new Feature(Line, Paths(false, [(0, 0), (50, 50)]), ("class", "fence"))),
            Layer("building",
                new Feature(Polygon, Paths(true, Square(2010, 1010, 60))),
                new Feature(Polygon, Paths(true, Square(3500, 3500, 10)))));

        var elements = VectorTileAeroway.Decode(tile, 14, 2620, 6332);

        // The expected kinds follow the layer and feature order, with the fence missing and a
        // single building ending up as Terminal.
        Assert.Equal([DiagramKind.Runway, DiagramKind.RunwayArea, DiagramKind.Taxiway, DiagramKind.Apron, DiagramKind.Gate, DiagramKind.Terminal],
            elements.Select(e => e.Kind));
        Assert.Equal("10/28", elements[0].Label);
        // Element 3 is the apron polygon.
        Assert.True(elements[3].Closed);
        var (lat, lon) = elements[0].Points[0];
        // The runway's first vertex (100, 2000), converted with extent 4096 at tile 14/2620/6332.
        Assert.Equal(VectorTileAeroway.ToLatLon(100, 2000, 4096, 14, 2620, 6332), (lat, lon));
        // Converting that point back must land in the same tile.
        Assert.Equal((2620, 6332), VectorTileAeroway.TileFor(lat, lon, 14));
    }

    [Fact]
    public void Basemap_decodes_water_with_its_coast_roads_and_places()
    {
        // At ignores z, so the same bytes can be decoded at two zooms and only zoom-dependent
        // output should change.
        byte[] At(int z) => Tile(
            Layer("water", new Feature(Polygon, Paths(true, [(-10, -10), (2000, -10), (2000, 2000), (-10, 2000)]))),
            Layer("transportation",
                new Feature(Line, Paths(false, [(0, 3000), (4096, 3000)]), ("class", "motorway")),
                new Feature(Line, Paths(false, [(0, 3500), (4096, 3500)]), ("class", "motorway"), ("brunnel", "tunnel"))),
            Layer("place", new Feature(Point, Dot(3000, 1000), ("class", "city"), ("name", "Springfield"), ("rank", "3"))),
            Layer("poi", new Feature(Point, Dot(1, 1), ("class", "cafe"))));

        var parts = BasemapTile.Decode(At(13), 13, 1310, 3166);

        // The poi layer yields nothing, and Coast is derived from the water polygon.
        Assert.Equal([BasemapKind.Water, BasemapKind.Coast, BasemapKind.Motorway, BasemapKind.Place], parts.Select(p => p.Kind));
        // Only the sides inside the tile are shoreline: the right and bottom ones, as one line.
        var coast = (MultiLineString)parts[1].Geometry;
        // The right and bottom sides meet at (2000, 2000), giving one line of three points.
        Assert.Equal(3, Assert.Single(coast.Geometries).NumPoints);
        Assert.Equal(1, parts[2].Geometry.NumGeometries); // the tunnel is hidden below z14
        // The rank attribute is the string "3" and comes back as the integer 3.
        Assert.Equal(("Springfield", 3, "city"), (parts[3].Name, parts[3].Rank, parts[3].PlaceClass));

        // At z14 the tunnel motorway is kept as well, giving two lines.
        Assert.Equal(2, BasemapTile.Decode(At(14), 14, 2620, 6332).Single(p => p.Kind == BasemapKind.Motorway).Geometry.NumGeometries);
    }
}
