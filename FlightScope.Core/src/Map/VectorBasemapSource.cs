using BruTile;
using BruTile.Predefined;
using FlightScope.Core.Api;
using SkiaSharp;
using Mapsui.Styles;

namespace FlightScope.Core.Map;

/// <summary>
/// Local tile source carto-styling OpenFreeMap's vector tiles. Drawn at
/// scale 2, it renders Mapbox/MapLibre-style:
///     · land (the background); water, rivers and coastlines
///     · green areas (parks, woods) and residential land filled
///     · roads and country and state borders stroked
/// </summary>
public sealed class VectorBasemapSource : ILocalTileSource
{
    const double R = 20037508.342789244;
    const int Size = 512;

    readonly AerowayTileClient _client;
    readonly BasemapPalette _palette;
    int _rendered;

    public const int Scale = 2;

    public Attribution Attribution { get; } =
        new Attribution("© OpenMapTiles © OpenStreetMap contributors", "https://openfreemap.org");

    public VectorBasemapSource(AerowayTileClient client, BasemapPalette palette)
    {
        _client = client;
        _palette = palette;
        Schema = new GlobalSphericalMercator(0, 18);
    }

    public ITileSchema Schema { get; }

    public string Name => "OpenFreeMap";

    public bool Dark => _palette.Dark;

    public int Rendered => _rendered;

    /// <summary>
    /// Vector tiles are used one zoom below the drawn level, for z0-14 only.
    /// Deeper levels are crops of a z14 tile.
    /// </summary>
    public static int VectorZoom(int level) => Math.Clamp(level - 1, 0, 14);

    public async Task<byte[]?> GetTileAsync(TileInfo tileInfo)
    {
        var level = tileInfo.Index.Level;
        var col = tileInfo.Index.Col;
        var row = tileInfo.Index.Row;

        // Every level is drawn from the vector tile that covers it in the
        // z0-14 pyramid; from level 15 on the z14 tile is reused.
        var vz = VectorZoom(level);
        // A level 16 tile at col 40000 has shift 2, so it reads the z14 tile at col 10000; its own
        // position inside that tile comes from level, col and row in Paint.
        var shift = level - vz;
        var key = (vz, col >> shift, row >> shift);

        var parts = await _client.BasemapAsync(key).ConfigureAwait(false);
        if (parts is null) return null;               // not available (yet)

        return await Task.Run(() => Paint(parts, level, col, row, vz)).ConfigureAwait(false);
    }

    byte[] Paint(List<BasemapPart> parts, int level, int col, int row, int vz)
    {
        // geometry arrives as global spherical mercator (metres); the drawn
        // tile may be a > 14 crop of its source tile.
        var b = 2 * R / (1L << level);
        var minX = -R + col * b;
        var maxY = R - row * b;
        var env = new NetTopologySuite.Geometries.Envelope(minX, minX + b, maxY - b, maxY);
        // Geometry reaching 5% past each edge is still drawn, so round caps and wide strokes that
        // cross the border are not cut off at tile seams.
        env.ExpandBy(b * 0.05);
        // Pixels per metre: at level 0 the tile spans about 40,075 km, so one pixel is roughly 78
        // km.
        var scale = Size / b;

        using var bmp = new SKBitmap(Size, Size, SKColorType.Rgba8888, SKAlphaType.Premul);
        using var canvas = new SKCanvas(bmp);
        canvas.Clear(_palette.Land);   // the land fills every pixel; no sea layer needed

        using var stroke = new SKPaint { IsAntialias = true, StrokeCap = SKStrokeCap.Round, StrokeJoin = SKStrokeJoin.Round };
        using var dash = SKPathEffect.CreateDash(new[] { 8f, 6f }, 0);

        // parts are drawn in the order of their kind; place names are left out
        foreach (var part in parts.Where(p => p.Kind != BasemapKind.Place).OrderBy(p => p.Kind))
        {
            // Even-odd filling makes interior rings draw as holes whatever their winding
            // direction.
            using var path = new SKPath { FillType = SKPathFillType.EvenOdd };
            var any = false;
            for (var i = 0; i < part.Geometry.NumGeometries; i++)
            {
                var g = part.Geometry.GetGeometryN(i);
                // Parts out of view are skipped, and a crop of a z14 tile drops most of them here.
                if (!g.EnvelopeInternal.Intersects(env)) continue;
                any = true;
                if (g is NetTopologySuite.Geometries.Polygon poly)
                {
                    Add(path, poly.ExteriorRing.Coordinates, close: true);
                    foreach (var hole in poly.InteriorRings) Add(path, hole.Coordinates, close: true);
                }
                else
                {
                    Add(path, g.Coordinates, close: false);
                }
            }
            // A kind with nothing in view is never drawn, which keeps the paint state below from
            // changing for an empty path.
            if (!any) continue;

            stroke.Color = _palette.Color(part.Kind);
            if (BasemapPalette.IsArea(part.Kind))
            {
                stroke.Style = SKPaintStyle.Fill;
                // The shared paint is reused across kinds, so the dash has to be cleared for fills
                // and for every stroke other than a state border.
                stroke.PathEffect = null;
            }
            else
            {
                stroke.Style = SKPaintStyle.Stroke;
                // Widths are in map pixels; multiplying by Scale keeps them the same on screen in
                // a 512-pixel tile drawn at scale 2.
                stroke.StrokeWidth = (float)(BasemapPalette.Width(part.Kind, level) * Scale);
                stroke.PathEffect = part.Kind == BasemapKind.StateBorder ? dash : null;
            }
            canvas.DrawPath(path, stroke);
        }

        void Add(SKPath path, NetTopologySuite.Geometries.Coordinate[] cs, bool close)
        {
            // A single point gives no line to draw, so it is skipped.
            if (cs.Length < 2) return;
            // Y is flipped because mercator Y grows northward and canvas Y grows downward.
            path.MoveTo((float)((cs[0].X - minX) * scale), (float)((maxY - cs[0].Y) * scale));
            for (var i = 1; i < cs.Length; i++)
                path.LineTo((float)((cs[i].X - minX) * scale), (float)((maxY - cs[i].Y) * scale));
            if (close) path.Close();
        }

        // Counted before encoding, so a failed encode still counts as a render.
        Interlocked.Increment(ref _rendered);
        using var image = SKImage.FromBitmap(bmp);
        using var data = image.Encode(SKEncodedImageFormat.Png, 100);
        return data.ToArray();
    }
}

/// <summary>
/// Hand-tuned style: colours and stroke widths for every kind of basemap
/// part, in a dark and a light variant.
/// </summary>
public sealed class BasemapPalette
{
    public BasemapPalette(bool dark) => Dark = dark;

    public bool Dark { get; }

    public SKColor Land => SKColor.Parse(Dark ? "#0c0c0c" : "#f6f3ee");

    public SKColor Color(BasemapKind k) => k switch
    {
        // water bodies, rivers and coastlines
        BasemapKind.Water => SKColor.Parse(Dark ? "#1b1b1d" : "#c4d3dd"),
        BasemapKind.Waterway => SKColor.Parse(Dark ? "#1b1b1d" : "#b4c6d2"),
        BasemapKind.Coast => SKColor.Parse(Dark ? "#38383e" : "#9fb3c1"),

        // green space and residential land
        BasemapKind.Park => SKColor.Parse(Dark ? "#1c1f1c" : "#e2e8dc"),
        BasemapKind.Wood => SKColor.Parse(Dark ? "#161816" : "#e7ebe1"),
        BasemapKind.Residential => SKColor.Parse(Dark ? "#0f0e0e" : "#efebe5"),

        // roads, from motorways down to minor streets
        BasemapKind.Motorway => SKColor.Parse(Dark ? "#4a4a4a" : "#c7b9a3"),
        BasemapKind.Major => SKColor.Parse(Dark ? "#3c3c3c" : "#d3cbbf"),
        BasemapKind.Secondary => SKColor.Parse(Dark ? "#2e2e2e" : "#dcd6cc"),
        BasemapKind.Minor => SKColor.Parse(Dark ? "#222222" : "#e6e1d9"),

        // national and province/state borders
        BasemapKind.CountryBorder => SKColor.Parse(Dark ? "#5c5c5c" : "#a59d92"),
        BasemapKind.StateBorder => SKColor.Parse(Dark ? "#3a3a3a" : "#c6bfb5"),

        _ => SKColor.Parse("#808080")
    };

    /// <summary>
    /// Anything not listed here is drawn as a stroke, Coast included.
    /// </summary>
    public static bool IsArea(BasemapKind k) => k is
        BasemapKind.Water or BasemapKind.Park or BasemapKind.Wood or BasemapKind.Residential;

    /// <summary>Stroke width in map pixels (before <see cref="VectorBasemapSource.Scale"/>), stepped by level.</summary>
    public static double Width(BasemapKind k, int level) => k switch
    {
        BasemapKind.Motorway => level <= 6 ? 0.8 : level <= 8 ? 1.2 : level <= 10 ? 1.8 : level <= 12 ? 2.6 : level <= 14 ? 3.6 : 5,
        BasemapKind.Major => level <= 7 ? 0.6 : level <= 9 ? 1.0 : level <= 11 ? 1.6 : level <= 13 ? 2.4 : level <= 14 ? 3.2 : 4.4,
        BasemapKind.Secondary => level <= 10 ? 0.8 : level <= 12 ? 1.2 : level <= 14 ? 2.0 : 3.2,
        BasemapKind.Minor => level <= 13 ? 0.7 : level <= 14 ? 1.2 : 2.0,
        BasemapKind.Waterway => level <= 11 ? 0.8 : 1.5,
        BasemapKind.Coast => level <= 7 ? 0.8 : 1.1,
        BasemapKind.CountryBorder => level <= 5 ? 0.9 : 1.3,
        BasemapKind.StateBorder => 0.7,
        _ => 0
    };

    /// <summary>
    /// The same colour as the tiled basemap, for layers that Mapsui draws itself.
    /// </summary>
    public Color MapsuiColor(BasemapKind k)
    {
        var c = Color(k);
        return Mapsui.Styles.Color.FromArgb(c.Alpha, c.Red, c.Green, c.Blue);
    }

    public Color MapsuiLand
    {
        // The land colour is forced opaque.
        get { var c = Land; return Mapsui.Styles.Color.FromArgb(255, c.Red, c.Green, c.Blue); }
    }
}
