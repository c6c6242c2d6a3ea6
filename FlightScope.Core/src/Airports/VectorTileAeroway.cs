using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace FlightScope.Core.Airports;

/// <summary>Runway, taxiway, apron, terminal, gate, helipad and airport-name features decoded from one vector tile.</summary>
public static class VectorTileAeroway
{
    /// <summary>Marker for a building that has not yet been classified as a terminal.</summary>
    private const DiagramKind BuildingCandidate = (DiagramKind)999;

    /// <summary>Decodes a vector tile into airport diagram elements in latitude/longitude.</summary>
    public static List<DiagramElement> Decode(byte[] tile, int z, int x, int y)
    {
        // Elements from every layer collect here first, because terminal classification needs all
        // gates and aprons of the tile before any building can be judged.
        var r = new List<DiagramElement>();
        var p = new ProtobufReader(tile);
        try
        {
            while (p.More)
            {
                var (fn, wt) = p.Key();
                if (fn == 3 && wt == 2)
                {
                    var layer = p.Bytes();
                    // A failure inside one layer drops only that layer; features already added
                    // from earlier layers stay in the result.
                    try { DecodeLayer(layer, z, x, y, r); } catch (System.Exception) { /* bad layer: skip it */ }
                }
                else p.Skip(wt);
            }
        }
        catch (System.Exception) { /* malformed tile: omit silently */ }
        // Runs even when the tile was malformed, so partially decoded elements are still filtered
        // and returned.
        return KeepTerminals(r);
    }

    /// <summary>Turns building candidates that lie near a gate, or are large enough and overlap an apron, into terminals; all other buildings are dropped.</summary>
    static List<DiagramElement> KeepTerminals(List<DiagramElement> all)
    {
        // Aprons are reduced to bounding boxes, so the overlap test below is box against box, not
        // polygon against polygon.
        var footprints = all.Where(e => e.Kind == DiagramKind.Apron).Select(Box).ToList();
        var gates = all.Where(e => e.Kind == DiagramKind.Gate).Select(e => e.Points[0]).ToList();
        var r = new List<DiagramElement>(all.Count);
        foreach (var e in all)
        {
            if (e.Kind != BuildingCandidate)
            {
                r.Add(e);
                continue;
            }
            var b = Box(e);
            // Keep a building when it lies near a gate node, or when it is not tiny and overlaps an apron footprint.
            var nearGate = gates.Any(g => g.Lat >= b.MinLat - 0.0008 && g.Lat <= b.MaxLat + 0.0008 && g.Lon >= b.MinLon - 0.0008 && g.Lon <= b.MaxLon + 0.0008);
            // Buildings whose box area is at most 3e-07 square degrees never qualify through an
            // apron, only through a nearby gate.
            var overlapsApron = (b.MaxLat - b.MinLat) * (b.MaxLon - b.MinLon) > 3e-07 && footprints.Any(a => b.MinLat <= a.MaxLat && b.MaxLat >= a.MinLat && b.MinLon <= a.MaxLon && b.MaxLon >= a.MinLon);
            // The building keeps its points and label; only its kind changes from the candidate
            // marker to Terminal.
            if (nearGate || overlapsApron) r.Add(e with { Kind = DiagramKind.Terminal });
        }
        return r;
    }

    /// <summary>
    /// Throws on an element with no points, so it relies on Flush never emitting an empty path.
    /// </summary>
    static (double MinLat, double MinLon, double MaxLat, double MaxLon) Box(DiagramElement e) => (e.Points.Min(p => p.Lat), e.Points.Min(p => p.Lon), e.Points.Max(p => p.Lat), e.Points.Max(p => p.Lon));

    static void DecodeLayer(System.ReadOnlyMemory<byte> data, int z, int tx, int ty, List<DiagramElement> result)
    {
        var p = new ProtobufReader(data);
        string? layerName = null;
        // 4096 is used when the layer carries no extent field.
        uint extent = 4096u;
        var keys = new List<string>();
        var values = new List<string?>();
        var features = new List<System.ReadOnlyMemory<byte>>();
        while (p.More)
        {
            var (fn, wt) = p.Key();
            switch (fn)
            {
                case 1 when wt == 2: layerName = p.String(); break;
                case 2 when wt == 2: features.Add(p.Bytes()); break;
                case 3 when wt == 2: keys.Add(p.String()); break;
                // Values are stored even when they decode to null, so tag indices stay aligned
                // with the layer's value table.
                case 4 when wt == 2: values.Add(ValueString(p.Bytes())); break;
                case 5 when wt == 0: extent = (uint)p.Varint(); break;
                default: p.Skip(wt); break;
            }
        }
        // The whole layer is parsed before its name is checked, because the name field may come
        // after the features.
        if (layerName != "aeroway" && layerName != "building" && layerName != "aerodrome_label") return;
        foreach (var feat in features)
        {
            try
            {
                var f = new ProtobufReader(feat);
                var tags = new List<uint>();
                var geomCmds = new List<uint>();
                int geomType = 0;
                while (f.More)
                {
                    var (fn, wt) = f.Key();
                    if (fn == 2 && wt == 2) tags.AddRange(f.Packed());
                    else if (fn == 3 && wt == 0) geomType = (int)f.Varint();
                    else if (fn == 4 && wt == 2) geomCmds.AddRange(f.Packed());
                    else f.Skip(wt);
                }
                string? cls = null, refTag = null, airportName = null;
                // Tags come in key/value index pairs; a trailing odd index is ignored, and an
                // out-of-range index yields a null key or value.
                for (int i = 0; i + 1 < tags.Count; i += 2)
                {
                    var k = (int)tags[i] < keys.Count ? keys[(int)tags[i]] : null;
                    var v = (int)tags[i + 1] < values.Count ? values[(int)tags[i + 1]] : null;
                    if (k == "class") cls = v;
                    else if (k == "ref") refTag = string.IsNullOrWhiteSpace(v) ? null : v.Trim();
                    else if ((k == "name_en" || (k == "name" && airportName == null))) airportName = string.IsNullOrWhiteSpace(v) ? airportName : v.Trim();
                }
                foreach ((var pts, bool isClosed, double sArea) in Geometry(geomCmds, extent, z, tx, ty))
                {
                    // In tile coordinates an exterior ring has a positive shoelace area; holes are negative.
                    if (layerName == "building")
                    {
                        // Only exterior rings with at least four points, the first repeated as the
                        // last, become candidates; holes are dropped.
                        if (geomType == 3 && sArea > 0 && pts.Count >= 4) result.Add(new DiagramElement(BuildingCandidate, pts, true, null));
                        continue;
                    }
                    if (layerName == "aerodrome_label")
                    {
                        if (geomType == 1 && airportName is not null) result.Add(new DiagramElement(DiagramKind.AirportName, pts, false, airportName));
                        continue;
                    }
                    var kind = cls switch
                    {
                        "helipad" => geomType switch { 1 => DiagramKind.Helipad, 3 => DiagramKind.Helipad, _ => (DiagramKind?)null },
                        "runway" => geomType switch { 2 => DiagramKind.Runway, 3 => DiagramKind.RunwayArea, _ => null },
                        "taxiway" => geomType == 2 ? DiagramKind.Taxiway : null,
                        "apron" => geomType == 3 ? DiagramKind.Apron : null,
                        "gate" => geomType == 1 ? DiagramKind.Gate : null,
                        _ => null
                    };
                    if (kind is null) continue;
                    // Polygon holes, and rings with zero area, are never emitted as aeroway areas.
                    if (geomType == 3 && sArea <= 0) continue;
                    // Helipads are labelled "H", whatever their geometry size.
                    if (kind == DiagramKind.Helipad)
                    {
                        // Helipads skip the point-count checks below, so a single-point helipad is
                        // kept.
                        result.Add(new DiagramElement(kind.Value, pts, geomType == 3, "H"));
                        continue;
                    }
                    if (geomType == 3 && pts.Count < 4) continue;
                    if (geomType == 2 && pts.Count < 2) continue;
                    result.Add(new DiagramElement(kind.Value, pts, geomType == 3, refTag));
                }
            }
            catch (System.Exception) { /* one bad feature must never throw */ }
        }
    }

    /// <summary>Decodes MVT geometry commands into lat/lon paths (X right, Y down in tile pixels, converted back to web-mercator degrees). The third element is the shoelace area of a closed ring in tile coordinates: clockwise and positive, counter-clockwise and negative, holes negative; open paths have zero area.</summary>
    static List<(List<(double Lat, double Lon)> Pts, bool IsClosed, double SArea)> Geometry(List<uint> g, uint extent, int z, int tx, int ty)
    {
        var builder = new PathBuilder { extent = extent, z = z, tx = tx, ty = ty };
        builder.parts = new List<(List<(double Lat, double Lon)>, bool, double)>();
        builder.cur = new List<(int X, int Y)>();
        int x = 0, y = 0, ci = 0;
        while (ci < g.Count)
        {
            // The low 3 bits are the command id and the rest is the repeat count; for example 9 is
            // MoveTo once and 18 is LineTo twice.
            uint cmd = g[ci] & 0x7, n = g[ci] >> 3; ci++;
            if (cmd == 1)
            {
                // Every MoveTo starts a new open path, so a MultiPoint yields one single-point
                // path for each point.
                for (int i = 0; i < n && ci + 1 < g.Count; i++) { builder.Flush(false); x += Zig(g[ci++]); y += Zig(g[ci++]); builder.cur.Add((x, y)); }
            }
            else if (cmd == 2)
            {
                // Cursor coordinates are cumulative deltas carried across paths, as MVT requires;
                // the loop stops early if a pair of parameters is missing.
                for (int i = 0; i < n && ci + 1 < g.Count; i++) { x += Zig(g[ci++]); y += Zig(g[ci++]); builder.cur.Add((x, y)); }
            }
            else if (cmd == 7) builder.Flush(true);
            else break;
        }
        // Emits any trailing path that no ClosePath ended, as an open path with zero area.
        builder.Flush(false);
        return builder.parts;
    }

    /// <summary>Converts an MVT tile pixel back to web-mercator lat/lon.</summary>
    public static (double Lat, double Lon) ToLatLon(double px, double py, double extent, int z, int tx, int ty)
    {
        double n = System.Math.Pow(2, z);
        // For example, z=1, tx=1, px=0 gives lon 0, and px=extent gives lon 180.
        double lon = (tx + px / extent) / n * 360 - 180;
        double lat = System.Math.Atan(System.Math.Sinh(System.Math.PI * (1 - 2 * (ty + py / extent) / n))) * 180 / System.Math.PI;
        return (lat, lon);
    }

    /// <summary>Computes which web-mercator tile contains a point at a zoom.</summary>
    public static (int X, int Y) TileFor(double lat, double lon, int z)
    {
        double n = System.Math.Pow(2, z);
        int x = (int)System.Math.Floor((lon + 180) / 360 * n);
        // Clamping keeps tan and sec finite, with the result near the web-mercator edge.
        double latRad = System.Math.Clamp(lat, -85.05, 85.05) * System.Math.PI / 180;
        int y = (int)System.Math.Floor((1 - System.Math.Log(System.Math.Tan(latRad) + 1 / System.Math.Cos(latRad)) / System.Math.PI) / 2 * n);
        // Clamping also pulls longitudes outside -180..180 back to the edge tiles.
        return (System.Math.Clamp(x, 0, (int)n - 1), System.Math.Clamp(y, 0, (int)n - 1));
    }

    /// <summary>
    /// Zigzag decoding: 0→0, 1→-1, 2→1, 3→-2.
    /// </summary>
    internal static int Zig(uint v) => (int)(v >> 1) ^ -((int)(v & 1));

    /// <summary>Reads an MVT value as text: string, int, uint and zigzag-encoded sint values; other value types yield null.</summary>
    internal static string? ValueString(System.ReadOnlyMemory<byte> data)
    {
        var p = new ProtobufReader(data);
        while (p.More)
        {
            var (fn, wt) = p.Key();
            if (fn == 1 && wt == 2) return p.String();
            if (wt == 0)
            {
                var v = p.Varint();
                // Field 4 is int64 and field 5 is uint64. A negative int64 arrives as a large
                // unsigned varint and prints as that number.
                if (fn is 4 or 5) return v.ToString();
                // Field 6 is sint64 and is zigzag-decoded, the same as Zig but 64-bit.
                if (fn == 6) return ((long)v >>> 1 ^ -((long)v & 1)).ToString();
            }
            else p.Skip(wt);
        }
        return null;
    }

    /// <summary>Minimal protobuf reader — varints and length-delimited fields only.</summary>
    internal sealed class ProtobufReader
    {
        System.ReadOnlyMemory<byte> buf;
        int pos;
        public ProtobufReader(System.ReadOnlyMemory<byte> data) => buf = data;
        public bool More => pos < buf.Length;

        public ulong Varint()
        {
            ulong r = 0; int shift = 0;
            var span = buf.Span;
            while (true)
            {
                // Fails on a truncated buffer, or once more than ten bytes would be read, so a
                // varint can never run past 64 bits.
                if (pos >= span.Length || shift > 63) throw new System.FormatException();
                byte b = span[pos++];
                r |= (ulong)(b & 0x7F) << shift;
                if ((b & 0x80) == 0) return r;
                shift += 7;
            }
        }

        public (int Field, int Wire) Key() { ulong k = Varint(); return ((int)(k >> 3), (int)(k & 7)); }

        public System.ReadOnlyMemory<byte> Bytes()
        {
            int n = (int)Varint();
            // A length above int.MaxValue casts to a negative number and is rejected here, as is a
            // length past the buffer end.
            if (n < 0 || pos + n > buf.Length) throw new System.FormatException();
            var r = buf.Slice(pos, n); pos += n; return r;
        }

        public string String() => System.Text.Encoding.UTF8.GetString(Bytes().Span);

        public IEnumerable<uint> Packed()
        {
            var p = new ProtobufReader(Bytes()); var list = new List<uint>();
            while (p.More) list.Add((uint)p.Varint());
            return list;
        }

        public void Skip(int wire)
        {
            switch (wire)
            {
                case 0: Varint(); break;
                // Fixed64 and fixed32 skips are not bounds-checked here; an overrun shows up as
                // More turning false, or as the next read failing.
                case 1: pos += 8; break;
                case 2: Bytes(); break;
                case 5: pos += 4; break;
                default: throw new System.FormatException();
            }
        }
    }

    /// <summary>Collects tile-pixel points of the current path and emits finished paths in lat/lon.</summary>
    sealed class PathBuilder
    {
        public List<(int X, int Y)> cur = new();
        public List<(List<(double Lat, double Lon)> Pts, bool IsClosed, double SArea)> parts = new();
        public uint extent;
        public int z;
        public int tx;
        public int ty;

        /// <summary>Finishes the current path; a closed path gets its shoelace area and its first point repeated at the end.</summary>
        internal void Flush(bool closed)
        {
            if (cur.Count == 0) return;
            double area = 0;
            if (closed)
            {
                // Twice the shoelace area. With Y pointing down, a clockwise exterior ring comes
                // out positive. For example, (0,0),(1,0),(1,1) gives area 0.5.
                for (int i = 0; i < cur.Count; i++)
                {
                    var a = cur[i];
                    var b = cur[(i + 1) % cur.Count];
                    area += (double)a.X * b.Y - (double)b.X * a.Y;
                }
                // The closing point is added after the area is summed, so it does not count twice.
                cur.Add(cur[0]);
            }
            parts.Add((cur.Select(p => ToLatLon(p.X, p.Y, extent, z, tx, ty)).ToList(), closed, area / 2));
            // A fresh list is assigned rather than cleared, because the old points were already
            // projected into parts.
            cur = new List<(int X, int Y)>();
        }
    }
}
