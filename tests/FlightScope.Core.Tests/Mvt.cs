/*
 * Writes Mapbox vector tile bytes by hand for the decoder tests. Varint, Key and Bytes produce
 * protobuf fields. Layer builds one layer message with its name, features, shared key and value
 * tables and extent. Tile wraps each layer as field 3. Paths encodes geometry as command integers
 * with zigzag deltas.
 */
namespace FlightScope.Core.Tests;

/// <summary>Writes small Mapbox vector tiles (protobuf) for the decoders' tests.</summary>
static class Mvt
{
    /// <summary>
    /// These are the MVT geometry type numbers written into each feature.
    /// </summary>
    public const int Point = 1, Line = 2, Polygon = 3;

    public sealed record Feature(int Type, uint[] Geometry, params (string Key, string Value)[] Tags);

    public static byte[] Tile(params byte[][] layers) => [.. layers.SelectMany(l => Bytes(3, l))];

    public static byte[] Layer(string name, params Feature[] features)
    {
        // Keys and values are deduplicated across all features of the layer; each tag refers to
        // them by list index.
        var keys = features.SelectMany(f => f.Tags.Select(t => t.Key)).Distinct().ToList();
        var values = features.SelectMany(f => f.Tags.Select(t => t.Value)).Distinct().ToList();
        var body = new List<byte>();
        body.AddRange(Bytes(1, Text(name)));
        foreach (var f in features)
        {
            var tags = f.Tags.SelectMany(t => new[] { (uint)keys.IndexOf(t.Key), (uint)values.IndexOf(t.Value) });
            // A feature is written as layer field 2 and holds packed tags in field 2, its type as
            // varint field 3, and packed geometry in field 4.
            body.AddRange(Bytes(2, [.. Bytes(2, Packed(tags)), .. Key(3, 0), .. Varint((ulong)f.Type), .. Bytes(4, Packed(f.Geometry))]));
        }
        foreach (var k in keys) body.AddRange(Bytes(3, Text(k)));
        // Each value is a nested message whose string sits in field 1.
        foreach (var v in values) body.AddRange(Bytes(4, Bytes(1, Text(v))));
        // Field 5 is the extent, 4096, which matches the tile units Paths expects.
        body.AddRange([.. Key(5, 0), .. Varint(4096)]);
        return [.. body];
    }

    /// <summary>Geometry commands of paths in tile units (extent 4096), the cursor carried across
    /// paths; closed paths end with ClosePath and leave out their repeated first point.</summary>
    public static uint[] Paths(bool closed, params (int X, int Y)[][] paths)
    {
        var g = new List<uint>();
        int x = 0, y = 0;
        foreach (var p in paths)
        {
            // This is MoveTo (command 1) with count 1: 1 | 1 << 3 = 9, followed by a delta from
            // the cursor.
            g.Add(1 | 1 << 3);
            g.AddRange([Zig(p[0].X - x), Zig(p[0].Y - y)]);
            (x, y) = p[0];
            // LineTo (command 2) carries the count of the remaining points; a one-point path
            // writes none.
            if (p.Length > 1) g.Add(2 | (uint)(p.Length - 1) << 3);
            foreach (var q in p.Skip(1))
            {
                g.AddRange([Zig(q.X - x), Zig(q.Y - y)]);
                (x, y) = q;
            }
            // ClosePath is command 7 with count 1, so 15.
            if (closed) g.Add(7 | 1 << 3);
        }
        return [.. g];
    }

    public static uint[] Dot(int x, int y) => Paths(false, [(x, y)]);

    /// <summary>
    /// Zigzag keeps small negatives small: 0→0, -1→1, 1→2, -2→3.
    /// </summary>
    static uint Zig(int v) => (uint)((v << 1) ^ (v >> 31));
    static byte[] Text(string s) => System.Text.Encoding.UTF8.GetBytes(s);
    static byte[] Key(int field, int wire) => Varint((ulong)(field << 3 | wire));
    static byte[] Bytes(int field, byte[] data) => [.. Key(field, 2), .. Varint((ulong)data.Length), .. data];
    static byte[] Packed(IEnumerable<uint> values) => [.. values.SelectMany(v => Varint(v))];

    static byte[] Varint(ulong v)
    {
        var b = new List<byte>();
        // Seven bits go in each byte, low bits first, with the high bit set while more follow. For
        // example, 300 becomes 0xAC 0x02, and 0 still writes a single 0 byte because of the
        // do-while.
        do { b.Add((byte)(v & 0x7F | (v > 0x7F ? 0x80u : 0))); v >>= 7; } while (v != 0);
        return [.. b];
    }
}
