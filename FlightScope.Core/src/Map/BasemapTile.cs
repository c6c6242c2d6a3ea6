/*
 * Turns one OpenMapTiles-schema vector tile into basemap parts in projected metres. Decode walks
 * the tile's layer messages and hands each one to DecodeLayer. DecodeLayer reads the layer's keys,
 * values and feature payloads, resolves each feature's tags and picks a BasemapKind. It then
 * decodes the feature's geometry with Parts and maps it from tile units to metres with
 * UnTransform. Polygons and lines go into per-kind lists shared by all layers of the tile and are
 * merged at the end into one MultiPolygon or MultiLineString per kind; place points stay separate
 * parts, and water rings also feed Coastline, which adds Coast lines.
 */
using System;
using System.Buffers;
using System.Linq;
using System.Collections.Generic;
using NetTopologySuite.Geometries;
using FlightScope.Core.Airports;
using static FlightScope.Core.Airports.VectorTileAeroway;

namespace FlightScope.Core.Map;

/// <summary>
/// Kind and Geometry are set for every part; Name, Rank and PlaceClass are filled only for Place
/// points, and other parts keep the defaults.
/// </summary>
public sealed record BasemapPart(BasemapKind Kind, Geometry Geometry, string? Name = null,
                                 int Rank = 0, string? PlaceClass = null);

/// <summary>
/// Decode a vector (MVT/Pbf) tile in the OpenMapTiles schema (water,
/// landuse, landcover, park, waterway, transportation, boundary, place)
/// into basemap parts, reusing the Pbf reader from the aeroway tiles.
/// Layers outside this set are skipped; features are classified by their
/// class / admin_level / maritime tags.
/// </summary>
public static class BasemapTile
{
    static readonly GeometryFactory Factory = new();
    /// <summary>
    /// Half-width of the projected square that the tiles subdivide: the world spans -R to R on both
    /// axes, and tile origins and scale are derived from it.
    /// </summary>
    const double R = 20037508.342789244;
    /// <summary>
    /// Layer names DecodeLayer accepts; a layer with any other name, or with no name, is read in
    /// full and then discarded.
    /// </summary>
    static readonly HashSet<string> Layers = new()
    {
        "water", "landuse", "landcover", "park",
        "waterway", "transportation", "boundary", "place",
    };

    /// <summary>
    /// z, x and y are the tile address used to place tile units in metres. Returns one merged part
    /// per polygon or line kind that received geometry, followed by the place points in decode
    /// order.
    /// </summary>
    public static List<BasemapPart> Decode(byte[] tile, int z, int x, int y)
    {
        var polys = new Dictionary<BasemapKind, List<Polygon>>();
        var lines = new Dictionary<BasemapKind, List<LineString>>();
        var places = new List<BasemapPart>();

        var r = new ProtobufReader(tile);
        try
        {
            while (r.More)
            {
                var (field, wire) = r.Key();
                // Field 3 with the length-delimited wire type holds one layer; every other
                // top-level field is skipped.
                if (field == 3 && wire == 2)
                {
                    var layer = r.Bytes();
                    // The collections are shared by all layers, so a layer that throws loses only
                    // its own remaining features.
                    try { DecodeLayer(layer, z, x, y, polys, lines, places); }
                    catch (Exception) { /* malformed layer — skip */ }
                }
                else r.Skip(wire);
            }
        }
        catch (Exception) { /* malformed tile — keep whatever decoded */ }

        var parts = new List<BasemapPart>();
        // Kinds whose list stayed empty, for example when every ring was too short, yield no part
        // instead of an empty multi-geometry.
        foreach (var (kind, list) in polys)
            if (list.Count > 0)
                parts.Add(new BasemapPart(kind, Factory.CreateMultiPolygon(list.ToArray())));
        foreach (var (kind, list) in lines)
            if (list.Count > 0)
                parts.Add(new BasemapPart(kind, Factory.CreateMultiLineString(list.ToArray())));
        parts.AddRange(places);
        return parts;
    }

    static void DecodeLayer(ReadOnlyMemory<byte> data, int z, int tx, int ty,
        Dictionary<BasemapKind, List<Polygon>> polys, Dictionary<BasemapKind, List<LineString>> lines,
        List<BasemapPart> places)
    {
        string? layerName = null;
        // Default extent used when the layer omits field 5.
        uint extent = 4096u;
        var keys = new List<string>(); var vals = new List<string>();
        // Feature payloads are held until the whole layer is read, because keys and values may
        // come after the features and tags index into both lists.
        var featurePayloads = new List<ReadOnlyMemory<byte>>();

        var r = new ProtobufReader(data);
        while (r.More)
        {
            var (field, wire) = r.Key();
            switch (field)
            {
                case 1 when wire == 2: layerName = r.String(); break;
                case 2 when wire == 2: featurePayloads.Add(r.Bytes()); break;     // features
                case 3 when wire == 2: keys.Add(r.String()); break;               // keys
                case 4 when wire == 2: vals.Add(ValueString(r.Bytes())); break;   // values
                case 5 when wire == 0: extent = (uint)r.Varint(); break;          // extent
                default: r.Skip(wire); break;
            }
        }
        if (layerName == null || !Layers.Contains(layerName)) return;

        int tiles = 1 << z;
        // Metres per tile unit: at z=0 with extent 4096 this is 2R/1/4096, about 9783.9 m.
        double scale = 2 * R / tiles / extent;
        // ox and oy are the tile's west and north edges; tile y grows downward, so oy starts from
        // R and y is subtracted later. tol is extent/512, which is 8 units at extent 4096.
        double ox = -R + tx * 2 * R / tiles,
               oy = R - ty * 2 * R / tiles,
               tol = extent / 512.0;

        foreach (var payload in featurePayloads)
        {
            try
            {
                var f = new ProtobufReader(payload);
                var tags = new List<uint>(); var geom = new List<uint>();
                uint type = 0;
                while (f.More)
                {
                    var (fd, fw) = f.Key();
                    // Tags arrive as a packed list of key-index and value-index pairs; geometry
                    // arrives as packed command integers.
                    if (fd == 2 && fw == 2) tags.AddRange(f.Packed());           // tags (packed)
                    else if (fd == 3 && fw == 0) type = (uint)f.Varint();        // geom type
                    else if (fd == 4 && fw == 2) geom.AddRange(f.Packed());      // geometry
                    else f.Skip(fw);
                }

                // ---- tags -> attributes ----
                string? cls = null, name = null, nameEn = null, adminLevel = null,
                        maritime = null, rank = null, brunnel = null;
                // An index outside the keys or values list gives null instead of throwing, a
                // trailing unpaired tag is ignored, and a repeated key keeps its last value.
                for (int i = 0; i + 1 < tags.Count; i += 2)
                {
                    string? k = tags[i] < keys.Count ? keys[(int)tags[i]] : null;
                    string? v = tags[i + 1] < vals.Count ? vals[(int)tags[i + 1]] : null;
                    switch (k)
                    {
                        case "class": cls = v; break;
                        case "name": name = v; break;
                        case "name_en": nameEn = v; break;
                        case "admin_level": adminLevel = v; break;
                        case "maritime": maritime = v; break;
                        case "rank": rank = v; break;
                        case "brunnel": brunnel = v; break;
                    }
                }

                // ---- classify ----
                BasemapKind? kind = layerName switch
                {
                    "water" when type == 3 =>
                        BasemapKind.Water,
                    "landuse" when type == 3 && cls == "residential" =>
                        BasemapKind.Residential,
                    "landuse" or "park" when type == 3 && (cls == "park" || cls == "cemetery" ||
                        cls == "national_park" || cls == "nature_reserve" || cls == "protected_area" ||
                        layerName == "park") => BasemapKind.Park,
                    "landcover" when type == 3 && (cls == "wood" || cls == "grass") =>
                        BasemapKind.Wood,
                    "waterway" when (type == 2 && (cls == "river" || cls == "canal")) ||
                        (cls == "stream" && z >= 13) => BasemapKind.Waterway,
                    "transportation" when type == 2 => cls switch
                    {
                        "motorway" => BasemapKind.Motorway,
                        "trunk" or "primary" => BasemapKind.Major,
                        "tertiary" or "secondary" => BasemapKind.Secondary,
                        "minor" => BasemapKind.Minor,
                        "service" when z >= 13 => BasemapKind.Minor,
                        _ => null,
                    },
                    "boundary" when type == 2 && maritime != "1" => adminLevel switch
                    {
                        "2" => BasemapKind.CountryBorder,
                        "3" or "4" => BasemapKind.StateBorder,
                        _ => null,
                    },
                    "place" when type == 1 => BasemapKind.Place,
                    _ => null,
                };
                // The stream case of the waterway rule tests only class and zoom, so this check
                // drops streams that are not line features (type 2); unmatched classes give null
                // and are skipped.
                if (kind == null || (kind == BasemapKind.Waterway && type != 2)) continue;
                // Relies on the road kinds being adjacent in BasemapKind. A tunnel road at z13 or
                // below is dropped; from z14 up it is kept.
                if (kind is >= BasemapKind.Motorway and <= BasemapKind.Minor
                    && brunnel == "tunnel" && z < 14) continue;   // hide tunnels below z14

                var u = new UnTransform
                {
                    ox = ox, scale = scale,
                    oy = oy,
                };
                // Parts thins line and ring vertices by tol but never point vertices.
                var parts = Parts(geom, (int)type, tol);

                if (kind == BasemapKind.Place)
                {
                    // Prefers name_en over name. A feature with neither name, or with no decoded
                    // point, is skipped; only the first point of a multi-point feature is used,
                    // and an absent or non-numeric rank becomes 99.
                    var placeName = !string.IsNullOrWhiteSpace(nameEn) ? nameEn : name;
                    if (string.IsNullOrWhiteSpace(placeName) || parts.Count == 0) continue;
                    var p = parts[0].pts[0];
                    places.Add(new BasemapPart(BasemapKind.Place,
                        Factory.CreatePoint(new Coordinate(u.ox + p.x * u.scale,
                                                           u.oy - p.y * u.scale)),
                        placeName.Trim(), int.TryParse(rank, out int rk) ? rk : 99, cls));
                    continue;
                }

                if (type == 3)
                {
                    // multipolygon from rings (winding-based hole assembly)
                    if (!polys.TryGetValue(kind.Value, out var list))
                        list = polys[kind.Value] = new List<Polygon>();
                    LinearRing? shell = null;
                    var holes = new List<LinearRing>();
                    void Emit()
                    {
                        if (shell != null) list.Add(Factory.CreatePolygon(shell, holes.ToArray()));
                        shell = null; holes = new List<LinearRing>();
                    }
                    // A ring with positive signed area in tile units starts a new polygon,
                    // following the MVT exterior-ring convention. Any other ring becomes a hole of
                    // the current shell, and a hole met before any shell is discarded; Emit closes
                    // the previous polygon first.
                    foreach (var (pts, area) in parts)
                    {
                        // Closed rings repeat their first point, so fewer than four points cannot
                        // form a ring; such rings are also left out of coastline tracing.
                        if (pts.Count < 4) continue;
                        var ls = Factory.CreateLinearRing(u.To(pts));
                        if (area > 0) { Emit(); shell = ls; }
                        else if (shell != null) holes.Add(ls);
                        // For water, additionally emit the ring's arcs off the
                        // tile border as Coast lines so the shoreline is a line,
                        // not a fill edge.
                        if (kind == BasemapKind.Water)
                            Coastline(pts, (int)extent, lines, u.To);
                    }
                    // Emits the last shell together with its holes.
                    Emit();
                }
                else
                {
                    // lines
                    if (!lines.TryGetValue(kind.Value, out var list))
                        list = lines[kind.Value] = new List<LineString>();
                    foreach (var (pts, _) in parts)
                    {
                        // A line left with fewer than two points after thinning is dropped.
                        if (pts.Count < 2) continue;
                        list.Add(Factory.CreateLineString(u.To(pts)));
                    }
                }
            }
            catch (Exception) { /* malformed feature — skip */ }
        }
    }

    /// <summary>
    /// Maps tile units to metres as x = ox + px*scale and y = oy - py*scale; at z=0 for tile 0,0,
    /// point (0,0) becomes (-R, R), the top-left corner.
    /// </summary>
    struct UnTransform
    {
        public double ox, scale, oy;   // scale = metres per tile unit (x and y)
        public Coordinate[] To(List<(int x, int y)> pts)
        {
            // A lambda in a struct instance method cannot capture this, so the struct is copied
            // into a local first.
            var t = this;
            return pts.Select(p =>
                new Coordinate(t.ox + p.x * t.scale, t.oy - p.y * t.scale)).ToArray();
        }
    }

    /// <summary>Water ring → Coast lines over the ring sides that do not lie
    /// on the tile border; sides on the border break the run, so the clipped
    /// tile edges never show as shoreline.</summary>
    static void Coastline(List<(int x, int y)> ring, int extent,
        Dictionary<BasemapKind, List<LineString>> lines,
        Func<List<(int x, int y)>, Coordinate[]> map)
    {
        // A side counts as border when both ends lie on or beyond the same tile edge, including
        // coordinates outside 0..extent. For example, (-64,10)->(-64,500) is border, while
        // (10,10)->(500,500) is not.
        bool Border((int x, int y) a, (int x, int y) b)
            => ((a.x <= 0 && b.x <= 0) || (a.x >= extent && b.x >= extent))
               || ((a.y <= 0 && b.y <= 0) || (a.y >= extent && b.y >= extent));

        if (!lines.TryGetValue(BasemapKind.Coast, out var list))
            list = lines[BasemapKind.Coast] = new List<LineString>();

        // Each run of consecutive non-border sides becomes one line. The closing side is included
        // because the ring repeats its first point, but a run that passes through the ring start
        // comes out as two lines.
        var run = new List<(int x, int y)>();
        for (int i = 0; i + 1 < ring.Count; i++)
        {
            int ax = ring[i].x, ay = ring[i].y, bx = ring[i + 1].x, by = ring[i + 1].y;
            if (Border(ring[i], ring[i + 1]))
            {
                // A run needs at least two points to form a line.
                if (run.Count >= 2) list.Add(Factory.CreateLineString(map(run)));
                run = new List<(int x, int y)>();
            }
            else
            {
                if (run.Count == 0) run.Add((ax, ay));
                run.Add((bx, by));
            }
        }
        if (run.Count >= 2) list.Add(Factory.CreateLineString(map(run)));
    }

    /// <summary>Decode MVT geometry commands into parts (tile units) with
    /// their signed area; line/ring vertices closer than tol to the previous
    /// one are dropped.</summary>
    static List<(List<(int x, int y)> pts, double area)> Parts(List<uint> g, int type, double tol)
    {
        // Each part is its vertex list plus, for closed rings, half the shoelace sum; open parts
        // carry area 0.
        var parts = new List<(List<(int x, int y)> pts, double area)>();
        var cur = new List<(int x, int y)>();

        void Flush(bool closed)
        {
            // An empty part, such as a ClosePath right after another, is not emitted.
            if (cur.Count == 0) return;
            double area = 0;
            if (closed)
            {
                for (int i = 0; i < cur.Count; i++)
                {
                    var a = cur[i];
                    var b = cur[(i + 1) % cur.Count];
                    area += (double)a.x * b.y - (double)b.x * a.y;
                }
                // The area is computed before the closing copy of the first point is appended. For
                // example, (0,0),(10,0),(0,10) sums 0+100+0, giving area 50.
                cur.Add(cur[0]);
            }
            parts.Add((cur, area / 2));
            cur = new List<(int x, int y)>();
        }

        void Add(int px, int py)
        {
            // Each new vertex is compared with the last kept one, so a string of small steps is
            // dropped until one axis drifts tol away. For example, with tol 8 and last kept
            // (100,100), the vertex (105,96) is dropped.
            if (type != 1 && cur.Count > 0)
            {
                var last = cur[cur.Count - 1];
                if (Math.Abs(last.x - px) < tol && Math.Abs(last.y - py) < tol) return;
            }
            cur.Add((px, py));
        }

        int x = 0, y = 0, idx = 0;
        // An unknown command id stops decoding, and the parts read so far are kept.
        while (idx < g.Count)
        {
            // The low 3 bits are the command id and the rest is the repeat count: 9 is MoveTo
            // once, 18 is LineTo twice, 15 is ClosePath.
            uint cmd = g[idx] & 7u;
            int count = (int)g[idx] >>> 3;
            idx++;
            if (cmd == 1)          // MoveTo
            {
                // Each MoveTo ends the current part as open, so every moved-to point starts a new
                // part. The loop stops early when fewer than two parameters remain; parameters are
                // zigzag deltas added to x and y, which carry over between parts.
                for (int n = 0; n < count && idx + 1 < g.Count; n++)
                {
                    Flush(false);
                    x += Zig(g[idx++]);
                    y += Zig(g[idx++]);
                    // The start point bypasses thinning.
                    cur.Add((x, y));
                }
            }
            else if (cmd == 2)     // LineTo
            {
                for (int n = 0; n < count && idx + 1 < g.Count; n++)
                {
                    x += Zig(g[idx++]);
                    y += Zig(g[idx++]);
                    Add(x, y);
                }
            }
            else if (cmd == 7)     // ClosePath
                Flush(true);
            else
                break;
        }
        // Emits the trailing open line or point; after a ClosePath the current list is already
        // empty, so nothing is repeated.
        Flush(false);
        return parts;
    }
}
