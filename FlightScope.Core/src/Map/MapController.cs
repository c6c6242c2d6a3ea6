/*
 * Builds and updates a Mapsui map in Web Mercator for a live flight display. The constructor
 * creates a fixed stack of layers and precomputes the plane icons and shared styles. After that,
 * public setters each rebuild one layer's features from latitude/longitude input: most project
 * points with SphericalMercator, replace the feature list, call FeaturesWereModified and ask the
 * map to redraw. The flight lookup and selected id are shared between UpdateFlights, Select and
 * DrawSelection, and the last route inputs are kept so SetSatellite can redraw the route with
 * satellite casings. A vector tile layer can be attached later and is rebuilt in place when the
 * theme changes, and airport diagrams are spread over zoom-limited shape layers plus three
 * decluttered label tiers.
 */
using Mapsui;
using Mapsui.Layers;
using Mapsui.Nts;
using Mapsui.Projections;
using Mapsui.Styles;
using Mapsui.Tiling.Layers;
using NetTopologySuite.Geometries;
using FlightScope.Core.Api;
using FlightScope.Core.Airports;
using BruTile.Predefined;
using BruTile.Web;

namespace FlightScope.Core.Map;

/// <summary>Drives the Mapsui map as a live aircraft surveillance display: basemap
/// polygons, flight icons, a selection ring, and a plotted route line — keeping Mapsui
/// types out of the view layer.</summary>
public sealed class MapController
{
    // One rotated-to-heading arrow per 5°; each heading × colour band is built once.
    private const int HeadingStep = 5;
    /// <summary>
    /// Attribute key that carries the flight id on plane features; HitTest reads it back from the
    /// feature that was hit, so both plane layers must set it.
    /// </summary>
    private const string FlightField = "fid";
    /// <summary>
    /// Attribute key for the ICAO code on airport points, read back by HitTestAirport; the
    /// selection ring on that layer has no such attribute, so a hit on it yields null.
    /// </summary>
    private const string AirportField = "apt";

    /// <summary>
    /// Band order fixes both the icon row in _planeStyles and the trail colour in _trailStyles, so
    /// Flight.AltitudeBand and history band values are indexes into this array.
    /// </summary>
    public static readonly (string Hex, string Label)[] Bands =
    {
        ("#94a3b8", "Ground"), ("#4ade80", "< 10k ft"), ("#38bdf8", "10–25k ft"),
        ("#a78bfa", "25–35k ft"), ("#f472b6", "35k+ ft"),
    };

    // Basemap: Natural Earth 50m land + lakes + border lines, static data in MemoryLayers.
    // Order bottom → top: satellite, land, lakes, borders.
    private readonly MemoryLayer _land, _lakes, _borders, _vtLabels;
    private readonly VectorStyle _landStyle, _lakeStyle, _borderStyle;
    private bool _showPlaceNames;

    /// <summary>
    /// Resolutions are map units per pixel; the diagram hides above 150 and its detail above 40, so
    /// taxiways and gate symbols appear only once zoomed further in than the outlines.
    /// </summary>
    public const double DiagramMaxResolution = 150;
    public const double DiagramDetailResolution = 40;
    private readonly MemoryLayer _diagram, _diagramDetail, _labelsFar, _labelsMid, _labelsNear;

    private readonly MemoryLayer _atc, _airports, _plan, _route, _flights, _selection;
    /// <summary>
    /// Example: a flight in band 2 heading 93° uses _planeStyles[2, 19], because 93 / 5 = 18.6
    /// rounds to slot 19.
    /// </summary>
    private readonly ImageStyle[,] _planeStyles;   // [band, heading/5°]
    private readonly ImageStyle[] _selectedStyles; // [heading/5°]
    private readonly IStyle _ringStyle;
    private bool _dark = true;

    public const string SatelliteAttribution =
        "Imagery: EOxCloudless https://cloudless.eox.at by EOX IT Services GmbH (Contains modified Copernicus Sentinel data 2016), CC BY 4.0";
    private readonly TileLayer _satellite;
    private readonly VectorStyle[] _trailStyles;
    private readonly VectorStyle _trailCasing;
    /// <summary>
    /// Last inputs to SetRoute, kept so SetSatellite can rebuild the route with or without casings
    /// without the caller resending them.
    /// </summary>
    private IReadOnlyList<(double Lat, double Lon, int Band)> _lastHistory = [];
    private IReadOnlyList<(double Lat, double Lon)> _lastPlan = [];
    private readonly VectorStyle _planCasing;
    private readonly VectorStyle _planStyle;
    private readonly SymbolStyle _atcStyle;
    /// <summary>
    /// Flights from the latest UpdateFlights with finite positions, keyed by FlightId; a repeated
    /// id keeps the later entry. Select replays these values and DrawSelection looks the selected
    /// flight up here.
    /// </summary>
    private readonly Dictionary<string, Flight> _byId = [];
    /// <summary>
    /// May name a flight that is absent from _byId, in which case the selection layer is simply
    /// left empty.
    /// </summary>
    private string? _selectedId;

    private AerowayTileClient? _vtClient;
    private TileLayer? _vtTiles;         // the live source layer, swappable in place
    /// <summary>
    /// Combines the tile coordinates and the theme of the last label build; emptied when names are
    /// hidden so the next SetPlaceLabels always rebuilds.
    /// </summary>
    private string _labelKey = "";

    public bool IsSatellite { get; private set; }

    /// <summary>
    /// Enumerates both diagram layers, so each read walks all their features.
    /// </summary>
    public int DiagramFeatureCount => _diagram.Features.Count() + _diagramDetail.Features.Count();

    public Mapsui.Map Map { get; }

    public MapController()
    {
        Map = new Mapsui.Map();
        // Layers use Style = null so only the styles added to each feature are drawn, never a
        // layer default.
        _land = new MemoryLayer("Land") { Style = null };
        // Satellite tiles start disabled and are switched on only through SetSatellite; 200 and
        // 300 bound how many tiles the layer keeps in memory.
        _satellite = new TileLayer(
            new HttpTileSource(new GlobalSphericalMercator(0, 14),
                "https://tiles.maps.eox.at/wmts/1.0.0/s2cloudless_3857/default/g/{z}/{y}/{x}.jpg",
                name: "EOxCloudless 2016"),
            200, 300)
        { Name = "Satellite", Enabled = false, Opacity = 0.85 };
        _dark = true;
        _lakes = new MemoryLayer("Lakes") { Style = null };
        _borders = new MemoryLayer("Borders") { Style = null };
        _vtLabels = new MemoryLayer("Place names") { Style = null, Enabled = false };
        _diagram = new MemoryLayer("Diagram") { Style = null, MaxVisible = DiagramMaxResolution };
        _diagramDetail = new MemoryLayer("DiagramDetail") { Style = null, MaxVisible = DiagramDetailResolution };
        // Three diagram-label tiers by zoom.
        _labelsFar = new MemoryLayer("DiagramLabelsFar") { Style = null, MaxVisible = DiagramDetailResolution, MinVisible = 6 };
        // The far, mid and near tiers hand over at resolutions 6 and 2, so zooming in moves from
        // one label set to the next.
        _labelsMid = new MemoryLayer("DiagramLabelsMid") { Style = null, MaxVisible = 6, MinVisible = 2 };
        _labelsNear = new MemoryLayer("DiagramLabelsNear") { Style = null, MaxVisible = 2 };
        _atc = new MemoryLayer("ATC") { Style = null };
        _airports = new MemoryLayer("Airports") { Style = null };
        _plan = new MemoryLayer("Plan") { Style = null };
        _route = new MemoryLayer("Route") { Style = null };
        _flights = new MemoryLayer("Flights") { Style = null };
        _selection = new MemoryLayer("Selection") { Style = null };

        // 360 / 5 gives 72 heading slots per band.
        _planeStyles = new ImageStyle[Bands.Length, 360 / HeadingStep];
        _selectedStyles = new ImageStyle[360 / HeadingStep];
        _landStyle = new VectorStyle { Outline = null };
        _lakeStyle = new VectorStyle { Outline = null };
        _borderStyle = new VectorStyle();
        // Shared by the selected flight and the selected airport, so both get the same ring.
        _ringStyle = new SymbolStyle
        {
            SymbolType = Mapsui.Styles.SymbolType.Ellipse,
            SymbolScale = 1.1,
            Fill = new Brush(Color.FromArgb(46, 99, 169, 255)),
            Outline = new Pen(Color.FromArgb(220, 99, 169, 255), 1.5)
        };
        // One trail style per band in Bands order, so a clamped band number indexes it directly.
        _trailStyles = Bands.Select(b => new VectorStyle
        {
            Line = new Pen(Color.FromString(b.Hex), 3.0)
            {
                PenStrokeCap = PenStrokeCap.Round, StrokeJoin = StrokeJoin.Round
            }
        }).ToArray();
        _trailCasing = new VectorStyle
        {
            // Casing is a fraction wider than the band stroke so the band reads against
            // the satellite imagery.
            Line = new Pen(Color.FromArgb(215, 8, 17, 31), 6.5)
            {
                PenStrokeCap = PenStrokeCap.Round, StrokeJoin = StrokeJoin.Round
            }
        };
        _planCasing = new VectorStyle
        {
            Line = new Pen(Color.FromArgb(170, 8, 17, 31), 4.0)
            {
                PenStrokeCap = PenStrokeCap.Round
            }
        };
        _planStyle = new VectorStyle
        {
            Line = new Pen(Color.FromArgb(170, 99, 169, 255), 1.8)
            {
                PenStyle = PenStyle.Dash, PenStrokeCap = PenStrokeCap.Round
            }
        };
        _atcStyle = new SymbolStyle
        {
            SymbolType = Mapsui.Styles.SymbolType.Ellipse,
            SymbolScale = 0.45,
            Fill = new Brush(Color.FromString("#22c55e")),
            Outline = new Pen(Color.White, 1.5)
        };

        // Icons are built up front: five bands × 72 headings, plus 72 larger white ones for the
        // selection, so drawing never creates styles.
        for (var b = 0; b < Bands.Length; b++)
            for (var i = 0; i < 360 / HeadingStep; i++)
                _planeStyles[b, i] = MakePlane(Bands[b].Hex, size: 18, heading: i * HeadingStep);
        for (var i = 0; i < 360 / HeadingStep; i++)
            _selectedStyles[i] = MakePlane("#ffffff", size: 26, heading: i * HeadingStep, selected: true);

        // Every coordinate given to the layers is projected to this CRS with SphericalMercator
        // before use.
        Map.CRS = "EPSG:3857";
        // Layers draw in list order, so the selection layer is topmost and satellite at the
        // bottom. Detail is added after the diagram, so taxiways and gate symbols paint over the
        // apron, terminal and runway fills.
        foreach (var l in new ILayer[] { _satellite, _land, _lakes, _borders, _vtLabels, _diagram, _diagramDetail, _labelsFar, _labelsMid, _labelsNear, _atc, _airports, _plan, _route, _flights, _selection })
            Map.Layers.Add(l);
        // Runs after the layers exist because it fills the land, lake and border styles that the
        // basemap features share.
        ApplyTheme(true);

        // Keep the view oriented over sensible content: pannable a little past either
        // antimeridian (the world repeats horizontally) and only between pole and pole
        // vertically, with zoom bounded to "whole world" through "single aircraft".
        var corner = SphericalMercator.FromLonLat(180, 85.05);
        // With 85.05° as the latitude limit corner.x is the world's half-width, so the factor 1.5
        // lets the view pan half a world past each side.
        Map.Navigator.OverridePanBounds = new MRect(-corner.x * 1.5, -corner.y, corner.x * 1.5, corner.y);
        // Resolution is held between 2 and 80,000 map units per pixel.
        Map.Navigator.OverrideZoomBounds = new MMinMax(2, 80_000);
    }

    /// <summary>
    /// Builds the icon from inline SVG, so no image files are needed; RotateWithMap keeps the drawn
    /// heading tied to north when the map is rotated.
    /// </summary>
    private static ImageStyle MakePlane(string hex, int size, double heading, bool selected = false)
    {
        // 24×24 glyph → the requested px canvas, rotated clockwise to its compass heading
        // about its centre.
        var outline = selected ? "#2563eb" : "#0b1220";
        var svg =
            $"<svg xmlns='http://www.w3.org/2000/svg' width='{size}' height='{size}' viewBox='0 0 24 24'>" +
            $"<path d='M12 1.5c.9 0 1.5 1.2 1.5 2.6v5.2l8 4.6v2.2l-8-2.4v4.6l2.4 1.8v1.8L12 21l-3.9 1.1v-1.8l2.4-1.8v-4.6l-8 2.4v-2.2l8-4.6V4.1c0-1.4.6-2.6 1.5-2.6z' " +
            $"fill='{hex}' stroke='{outline}' stroke-width='{(selected ? 1.6 : 1.1)}' stroke-linejoin='round'/></svg>";
        return new ImageStyle
        {
            Image = new Mapsui.Styles.Image { Source = "svg-content://" + svg },
            SymbolRotation = heading, RotateWithMap = true
        };
    }

    /// <summary>Loads the bundled Natural Earth layers off the UI thread and projects
    /// coordinates to Web Mercator once. Call once, after the map is attached to a view.</summary>
    public async Task LoadBasemapAsync()
    {
        // Parsing and projecting the three files happens on a thread-pool thread; only assigning
        // the results to layers happens after the await.
        var (land, lakes, borders) = await Task.Run(() =>
            (Load("ne_50m_land.geojson"),
             Load("ne_50m_lakes.geojson"),
             Load("ne_50m_admin_0_boundary_lines_land.geojson")));
        Assign(_land, land, _landStyle);
        Assign(_lakes, lakes, _lakeStyle);
        Assign(_borders, borders, _borderStyle);
        // RefreshData rather than RefreshGraphics because whole feature sets were replaced.
        Map.RefreshData();
    }

    private static void Assign(MemoryLayer layer, List<IFeature> features, IStyle style)
    {
        // Every feature holds the same style instance, so ApplyTheme recolours all of them by
        // changing that one object's fill or line.
        foreach (var f in features) f.Styles.Add(style);
        layer.Features = features;
        layer.FeaturesWereModified();
    }

    private static List<IFeature> Load(string name)
    {
        // Deserialises the embedded GeoJSON with System.Text.Json and projects a copy of
        // each geometry to Web Mercator.
        using var stream = System.Reflection.Assembly.GetExecutingAssembly()
                               .GetManifestResourceStream("FlightScope.Core.Data." + name)
                           ?? throw new InvalidOperationException("Missing basemap " + name);
        var options = new System.Text.Json.JsonSerializerOptions
            { Converters = { new NetTopologySuite.IO.Converters.GeoJsonConverterFactory() } };
        // A JSON null result becomes an empty collection, which gives an empty layer.
        var source = System.Text.Json.JsonSerializer
                         .Deserialize<NetTopologySuite.Features.FeatureCollection>(stream, options)
                     ?? [];
        var result = new List<IFeature>(source.Count);
        foreach (NetTopologySuite.Features.IFeature src in source)
        {
            // Copy leaves the source geometry untouched, because the filter rewrites coordinates
            // in place.
            var geom = src.Geometry.Copy();
            geom.Apply(new ToMercator());
            result.Add(new GeometryFeature(geom));
        }
        return result;
    }

    /// <summary>Projects every coordinate in place from WGS84 to Web Mercator, clamped to
    /// the Mercator latitude limit.</summary>
    private sealed class ToMercator : ICoordinateSequenceFilter
    {
        /// <summary>
        /// Done stays false so every coordinate is visited; GeometryChanged tells NTS the geometry
        /// was edited so cached envelopes are recomputed.
        /// </summary>
        public bool Done => false;
        public bool GeometryChanged => true;
        public void Filter(CoordinateSequence seq, int i)
        {
            // A latitude of 90 is clamped to 85.05 first, because Web Mercator y grows without
            // limit toward the poles.
            var m = SphericalMercator.FromLonLat(seq.GetX(i), Math.Clamp(seq.GetY(i), -85.05, 85.05));
            seq.SetX(i, m.x);
            seq.SetY(i, m.y);
        }
    }

    /// <summary>
    /// Imagery hides land, lakes and the vector tile layer but leaves borders. Route and theme are
    /// then reapplied because both read IsSatellite: the route gains dark casings and borders turn
    /// thin white.
    /// </summary>
    public void SetSatellite(bool on)
    {
        IsSatellite = on;
        _satellite.Enabled = on;
        _land.Enabled = _lakes.Enabled = !on;
        if (_vtTiles is not null) _vtTiles.Enabled = !on;
        SetRoute(_lastHistory, _lastPlan);
        ApplyTheme(_dark);
    }

    public void ApplyTheme(bool dark)
    {
        _dark = dark;
        if (IsSatellite)
        {
            // Keep the dark map backdrop for consistency; satellite tiles cover
            // nearly everything.
            Map.BackColor = Color.FromString("#05080f");
            // Borders become translucent white lines so they show over imagery; the border style
            // is replaced whenever IsSatellite is true.
            _borderStyle.Line = new Pen(Color.FromArgb(150, 255, 255, 255), 0.8);
            Map.RefreshGraphics();
            return;
        }
        var p = Palette;
        Map.BackColor = p.MapsuiColor(BasemapKind.Water);
        _landStyle.Fill = new Brush(p.MapsuiLand);
        // Lakes take the same water colour as the backdrop, so they read as holes in the land.
        _lakeStyle.Fill = new Brush(Map.BackColor);
        _borderStyle.Line = new Pen(p.MapsuiColor(BasemapKind.CountryBorder), 0.8);
        // The vector basemap bakes the palette into its source, so a theme switch rebuilds it.
        if (BasemapSource is { } source && source.Dark != dark)
            RebuildVectorTiles();
        Map.RefreshGraphics();
    }

    /// <summary>
    /// A new palette built from the current _dark flag on each read, so anything built after
    /// ApplyTheme uses the new theme.
    /// </summary>
    private BasemapPalette Palette => new(_dark);

    private Color LabelColor => _dark ? Color.FromString("#9a9a9a") : Color.FromString("#4b4b4b");

    private Color LabelHalo => _dark ? Color.FromArgb(220, 0, 0, 0) : Color.FromArgb(230, 255, 255, 255);

    /// <summary>
    /// Storing the client and rebuilding at once puts the tile layer into the stack; a later call
    /// with another client replaces the existing layer.
    /// </summary>
    public void AttachBasemap(AerowayTileClient client)
    {
        _vtClient = client;
        RebuildVectorTiles();
    }

    /// <summary>
    /// Null until AttachBasemap has built a layer, or when the tile layer's source is of another
    /// type.
    /// </summary>
    public VectorBasemapSource? BasemapSource => _vtTiles?.TileSource as VectorBasemapSource;

    /// <summary>Rebuilds the source layer in place from the current client and theme.</summary>
    void RebuildVectorTiles()
    {
        // Without a client there is nothing to build; ApplyTheme only reaches this when
        // BasemapSource is non-null.
        if (_vtClient is null) return;
        var layer = new TileLayer(new VectorBasemapSource(_vtClient, Palette), 200, 300) { Name = "OpenFreeMap", Enabled = !IsSatellite };
        var old = _vtTiles;
        _vtTiles = layer;
        // A first build goes right above borders: in the constructor's stack borders sit at index
        // 3, so the new layer lands at 4, before place names. A rebuild reuses the old layer's
        // index so draw order stays the same.
        var index = old is null ? Map.Layers.ToList().IndexOf(_borders) + 1 : Map.Layers.ToList().IndexOf(old);
        if (old is not null)
        {
            Map.Layers.Remove(old);
            // The index was taken while the old layer was still listed, so after removing it,
            // inserting at that index puts the new layer in its place.
            old.Dispose();
        }
        Map.Layers.Insert(index, layer);
        Map.RefreshData();
    }

    public bool ShowPlaceNames
    {
        get => _showPlaceNames;
        set
        {
            _showPlaceNames = value;
            _vtLabels.Enabled = value;
            // Clearing the key too means turning names back on rebuilds on the next SetPlaceLabels
            // even for an unchanged tile set.
            if (!value) { _labelKey = ""; _vtLabels.Features = []; }
            Map.RefreshGraphics();
        }
    }

    /// <summary>Builds the place labels from the decoded basemap tiles, showing each place
    /// class only from the zoom it belongs to.</summary>
    public void SetPlaceLabels(IReadOnlyList<((int, int, int) Tile, List<BasemapPart> Parts)> tiles)
    {
        // No change → no work: the same tile set is re-sent repeatedly.
        var key = string.Join(";", tiles.Select(t => t.Tile)) + _dark;
        // Example: two calls with the same tiles in the same order and theme give the same key and
        // the second returns here; a theme change alters the trailing True/False and forces a
        // rebuild, and a reordered tile list also rebuilds.
        if (key == _labelKey) return;
        _labelKey = key;
        var features = new List<IFeature>();
        foreach (var (tile, parts) in tiles)
        {
            // Item1 of the tile tuple is used as its zoom level.
            var zoom = tile.Item1;
            // Only place parts that pass PlaceVisible at this tile's zoom become labels, in rank
            // order within each tile.
            foreach (var part in parts.Where(p => p.Kind == BasemapKind.Place && PlaceVisible(p, zoom)).OrderBy(p => p.Rank))
            {
                var feature = new GeometryFeature(part.Geometry);
                // Country names are 13 and bold, states and cities 12 with cities bold, towns 11,
                // and every other class 10.
                feature.Styles.Add(new LabelStyle
                {
                    Text = part.Name,
                    ForeColor = LabelColor,
                    BackColor = null,
                    Halo = new Pen(LabelHalo, 2),
                    Font = new Font
                    {
                        Size = part.PlaceClass switch { "country" => 13, "state" or "city" => 12, "town" => 11, _ => 10 },
                        Bold = part.PlaceClass is "country" or "city",
                    },
                    CollisionDetection = true,
                });
                features.Add(feature);
            }
        }
        _vtLabels.Features = features;
        _vtLabels.FeaturesWereModified();
        Map.RefreshGraphics();
    }

    /// <summary>
    /// Example: a city of rank 5 is hidden at zoom 3, where only ranks up to 2 pass, but shows at
    /// zoom 4, where ranks up to 6 pass; from zoom 6 every city shows. Unknown classes never show.
    /// </summary>
    private static bool PlaceVisible(BasemapPart p, int z) => p.PlaceClass switch
    {
        "continent" => z <= 1,
        "country" => true,
        "state" or "province" => z >= 3,
        "city" => z >= 6 || p.Rank <= (z <= 3 ? 2 : 6),
        "town" => z >= 8,
        "village" => z >= 11,
        "quarter" or "suburb" or "hamlet" or "neighbourhood" => z >= 13,
        _ => false,
    };

    /// <summary>
    /// Rebuilds the whole flight layer on each call instead of diffing; flights with NaN or
    /// infinite positions are left out of both the layer and _byId, so they cannot be selected or
    /// hit.
    /// </summary>
    public void UpdateFlights(IReadOnlyList<Flight> flights)
    {
        _byId.Clear();
        var features = new List<IFeature>(flights.Count);
        foreach (var f in flights)
        {
            if (!double.IsFinite(f.Latitude) || !double.IsFinite(f.Longitude)) continue;
            _byId[f.FlightId] = f;
            // The selected flight is drawn on the selection layer instead.
            if (f.FlightId == _selectedId) continue;
            var (x, y) = SphericalMercator.FromLonLat(f.Longitude, f.Latitude);
            var point = new PointFeature(x, y);
            point[FlightField] = f.FlightId;
            // AltitudeBand must lie between 0 and Bands.Length − 1 here, since it indexes the icon
            // table directly.
            point.Styles.Add(_planeStyles[f.AltitudeBand, HeadingIndex(f.Heading)]);
            features.Add(point);
        }
        _flights.Features = features;
        _flights.FeaturesWereModified();
        // Runs after _byId is refilled, so the selected plane moves to its new position or
        // vanishes when its flight is gone.
        DrawSelection();
        Map.RefreshGraphics();
    }

    /// <summary>
    /// Headings are normalised into 0–360 before rounding to a 5° slot and wrapping. Example: −10
    /// becomes 350, slot 70; 358 gives 71.6, rounds to 72 and % 72 wraps it to slot 0. NaN or
    /// infinite headings use slot 0.
    /// </summary>
    private static int HeadingIndex(double heading)
        => (int)Math.Round((double.IsFinite(heading) ? (heading % 360 + 360) % 360 : 0) / HeadingStep) % (360 / HeadingStep);

    /// <summary>
    /// A changed id moves the plane between the flight and selection layers by replaying the cached
    /// flights. Only deselecting clears the route; selecting another flight leaves the old route
    /// until the caller sets one.
    /// </summary>
    public void Select(string? flightId)
    {
        var changed = _selectedId != flightId;
        _selectedId = flightId;
        // With no flights received yet nothing is redrawn; the next UpdateFlights applies the new
        // id.
        if (changed && _byId.Count > 0)
            UpdateFlights(_byId.Values.ToList());
        if (flightId is null)
            ClearRoute();
    }

    private void DrawSelection()
    {
        if (_selectedId is null || !_byId.TryGetValue(_selectedId, out var f))
        {
            _selection.Features = [];
            _selection.FeaturesWereModified();
            return;
        }
        var (x, y) = SphericalMercator.FromLonLat(f.Longitude, f.Latitude);
        // Ring and plane sit at the same point; only the plane carries the flight id.
        var ring = new PointFeature(x, y);
        ring.Styles.Add(_ringStyle);
        var plane = new PointFeature(x, y);
        plane[FlightField] = f.FlightId;
        plane.Styles.Add(_selectedStyles[HeadingIndex(f.Heading)]);
        _selection.Features = [ring, plane];
        _selection.FeaturesWereModified();
    }

    /// <summary>
    /// The caller supplies Mapsui's hit query; selection is passed before flights, and the returned
    /// feature's flight id comes back, or null for no hit or a feature without that attribute.
    /// </summary>
    public string? HitTest(Func<IEnumerable<ILayer>, MapInfo> getMapInfo)
        => getMapInfo([_selection, _flights]).Feature?[FlightField] as string;

    public void FlyTo(double lat, double lon, double maxResolution = 2500)
    {
        var target = SphericalMercator.FromLonLat(lon, lat);
        // Only ever zoom IN to reach the target, never out: maxResolution only caps the
        // zoom-in, it does not open a zoomed-out view.
        var res = Math.Min(Map.Navigator.Viewport.Resolution, maxResolution);
        // Example: from resolution 10,000 this zooms in to 2,500, but at 800 it stays at 800; the
        // move animates over 700 ms.
        Map.Navigator.CenterOnAndZoomTo(new MPoint(target.x, target.y), res, 700, Mapsui.Animations.Easing.CubicOut);
    }

    public void ZoomIn() => Map.Navigator.ZoomIn(300);

    public void ZoomOut() => Map.Navigator.ZoomOut(300);

    /// <summary>
    /// Centres on 10°E, 25°N at resolution 40,000, half the outer zoom bound of 80,000.
    /// </summary>
    public void ResetView()
    {
        var (x, y) = SphericalMercator.FromLonLat(10, 25);
        Map.Navigator.CenterOnAndZoomTo(new MPoint(x, y), 40_000, 600, Mapsui.Animations.Easing.CubicOut);
    }

    /// <summary>Draws the flown track, coloured per altitude band, and the dashed planned route.</summary>
    public void SetRoute(IReadOnlyList<(double Lat, double Lon, int Band)> history, IReadOnlyList<(double Lat, double Lon)> plan)
    {
        // Inputs are stored before drawing so SetSatellite can replay them.
        _lastHistory = history;
        _lastPlan = plan;
        var features = new List<IFeature>();
        var i = 0;
        // History is cut into runs of one band, each starting at the previous run's last point so
        // coloured pieces join. Example: bands [0,1,1,2] give points 0–2 in band 1 (the first
        // point takes the band of the one after it) and points 2–3 in band 2.
        while (i < history.Count - 1)
        {
            // Clamping keeps out-of-range band values inside the trail style array.
            var band = Math.Clamp(history[i + 1].Band, 0, Bands.Length - 1);
            var run = new List<(double Lat, double Lon)> { (history[i].Lat, history[i].Lon) };
            var j = i + 1;
            for (; j < history.Count && Math.Clamp(history[j].Band, 0, Bands.Length - 1) == band; j++)
                run.Add((history[j].Lat, history[j].Lon));
            // Lines may split a run at the antimeridian, so one run can become several features; a
            // history of fewer than two points adds none.
            features.AddRange(Lines(run, _trailStyles[band]));
            i = j - 1;
        }
        if (IsSatellite)
        {
            // Casing features reuse each trail's geometry and are listed ahead of all coloured
            // trails, so outlines sit beneath every band stroke.
            features = features.Select(f =>
            {
                var casing = new GeometryFeature(((GeometryFeature)f).Geometry);
                casing.Styles.Add(_trailCasing);
                return casing;
            }).ToList().Concat(features).ToList();
        }
        _route.Features = features;
        _route.FeaturesWereModified();
        // The plan gets the same casing treatment on imagery, with the casing listed before the
        // dashed line.
        _plan.Features = IsSatellite
            ? Lines(plan, _planCasing).Concat(Lines(plan, _planStyle)).ToList()
            : Lines(plan, _planStyle);
        _plan.FeaturesWereModified();
        Map.RefreshGraphics();
    }

    /// <summary>
    /// Clears both the drawn lines and the stored inputs, so a later SetSatellite does not bring
    /// the route back.
    /// </summary>
    public void ClearRoute() => SetRoute([], []);

    /// <summary>
    /// Boxed label with a solid background and no halo, used for runway and taxiway names;
    /// collision detection is off because Declutter has already thinned these labels.
    /// </summary>
    private static LabelStyle Label(string text, string fg, string bg, double size, bool bold = false) => new()
    {
        Text = text,
        ForeColor = Color.FromString(fg),
        BackColor = new Brush(Color.FromString(bg)),
        Font = new Font { Size = size, Bold = bold },
        Halo = null,
        Offset = new Offset(0, 0),
        CollisionDetection = false,
    };

    /// <summary>
    /// Label without a box but with a dark halo, used for area and gate names.
    /// </summary>
    private static LabelStyle Plain(string text, string fg, double size, bool bold = false) => new()
    {
        Text = text,
        ForeColor = Color.FromString(fg),
        BackColor = null,
        Font = new Font { Size = size, Bold = bold },
        Halo = new Pen(Color.FromArgb(235, 8, 17, 31), 3),
    };

    /// <summary>Keeps labels in priority order, dropping any that would sit too close to one
    /// already kept at the given resolution.</summary>
    private static List<PendingLabel> Declutter(IEnumerable<PendingLabel> labels, double res, double minPx)
    {
        // The cell is minPx screen pixels in map units. Example: at resolution 4 with 46 px a cell
        // is 184 units; a label clashes with a kept one under 184 apart in x and under about 83
        // (0.45 × 184) in y. Max guards against a zero resolution.
        var cell = Math.Max(1, res * minPx);
        var grid = new Dictionary<(long, long), List<Coordinate>>();
        var kept = new List<PendingLabel>();
        // Lower Priority values are kept first; OrderBy is stable, so labels of equal priority
        // keep their input order.
        foreach (var l in labels.OrderBy(p => p.Priority))
        {
            var key = ((long)Math.Floor(l.At.X / cell), (long)Math.Floor(l.At.Y / cell));
            var clash = false;
            // Checking the 3×3 neighbourhood is enough because the clash distance is at most one
            // cell on each axis.
            for (var dx = -1; dx <= 1 && !clash; dx++)
                for (var dy = -1; dy <= 1 && !clash; dy++)
                    if (grid.TryGetValue((key.Item1 + dx, key.Item2 + dy), out var near))
                        clash = near.Any(p => Math.Abs(p.X - l.At.X) < cell && Math.Abs(p.Y - l.At.Y) < cell * 0.45);
            if (clash) continue;
            if (!grid.TryGetValue(key, out var bucket))
                grid[key] = bucket = [];
            bucket.Add(l.At);
            kept.Add(l);
        }
        return kept;
    }

    /// <summary>Evenly spaced points along a line, centred in their intervals.</summary>
    private static List<Coordinate> Along(Coordinate[] line, double spacing)
    {
        var length = 0.0;
        for (var i = 1; i < line.Length; i++)
            length += line[i - 1].Distance(line[i]);
        var result = new List<Coordinate>();
        if (length <= 0) return result;
        // Example: a 1000-unit line with spacing 300 gives count 3, step about 333 and points near
        // 167, 500 and 833; a line shorter than the spacing still gets one point at its midpoint.
        var count = Math.Max(1, (int)(length / spacing));
        var step = length / count;
        var next = step / 2;
        var walked = 0.0;
        for (var i = 1; i < line.Length && result.Count < count; i++)
        {
            var segment = line[i - 1].Distance(line[i]);
            // One long segment can hold several points; zero-length segments are skipped so t
            // never divides by zero.
            while (segment > 0 && walked + segment >= next && result.Count < count)
            {
                var t = (next - walked) / segment;
                result.Add(new Coordinate(
                    line[i - 1].X + (line[i].X - line[i - 1].X) * t,
                    line[i - 1].Y + (line[i].Y - line[i - 1].Y) * t));
                next += step;
            }
            walked += segment;
        }
        return result;
    }

    /// <summary>
    /// Runway labels add one point of size on top of the tier scale; any other kind, such as gates,
    /// falls to the small plain style.
    /// </summary>
    private static IStyle StyleFor(PendingLabel l, double scale) => l.Kind switch
    {
        LabelKind.Runway => Label(l.Text, "#ffffff", "#1e3a8a", 11 * scale + 1, true),
        LabelKind.Taxiway => Label(l.Text, "#facc15", "#0b1220", 11 * scale, true),
        LabelKind.Area => Plain(l.Text, "#dbeafe", 10.5 * scale, true),
        _ => Plain(l.Text, "#93c5fd", 9 * scale),
    };

    /// <summary>
    /// Takes latitude first, the reverse of SphericalMercator's order, and does not clamp latitude.
    /// </summary>
    private static Coordinate Merc(double lat, double lon)
    {
        var (x, y) = SphericalMercator.FromLonLat(lon, lat);
        return new Coordinate(x, y);
    }

    /// <summary>Draws an airport ground layout: surfaces and runways on the diagram layer,
    /// taxiways and gate/stand symbols on the detail layer, and decluttered labels per zoom tier.</summary>
    public void SetDiagram(IEnumerable<DiagramElement> elements)
    {
        // Elements are sorted into buckets while read and the layers are filled only after the
        // loop, so draw order follows bucket, not input order.
        var shapes = new List<IFeature>();
        var pending = new List<PendingLabel>();
        var taxiLines = new List<(string Name, Coordinate[] Line)>();
        var taxiways = new List<IFeature>();
        var runways = new List<IFeature>();
        foreach (var element in elements)
        {
            try
            {
                var pts = element.Points.Select(p => Merc(p.Lat, p.Lon)).ToArray();
                switch (element.Kind)
                {
                    case DiagramKind.AirportName:
                        if (element.Label is { } airportName)
                            pending.Add(new PendingLabel(LabelKind.Area, airportName, pts[0], 1));
                        break;
                    case DiagramKind.Helipad:
                    {
                        // With four or more points the helipad is read as a ring and marked at its
                        // centroid, otherwise at its first point; NTS rejects a ring that is not
                        // closed, and the catch then skips the element.
                        var at = pts.Length >= 4 ? new Polygon(new LinearRing(pts)).Centroid.Coordinate : pts[0];
                        shapes.Add(Pt(at, StandStyle));
                        pending.Add(new PendingLabel(LabelKind.Gate, "H", at, 4));
                        break;
                    }
                    case DiagramKind.AreaLabel:
                        if (element.Label is { } areaName && pts.Length >= 4)
                            pending.Add(new PendingLabel(LabelKind.Area, areaName, new Polygon(new LinearRing(pts)).InteriorPoint.Coordinate, 2));
                        break;
                    case DiagramKind.Apron:
                    case DiagramKind.Terminal:
                    case DiagramKind.RunwayArea:
                    {
                        var area = new GeometryFeature(new Polygon(new LinearRing(pts)));
                        area.Styles.Add(element.Kind == DiagramKind.Apron ? ApronStyle
                            : element.Kind == DiagramKind.Terminal ? TerminalStyle : RunwayAreaStyle);
                        shapes.Add(area);
                        // Runway areas are never labelled; terminal labels (priority 1) are kept
                        // ahead of apron labels (priority 2).
                        if (element.Kind != DiagramKind.RunwayArea && element.Label is { } label)
                            pending.Add(new PendingLabel(LabelKind.Area, label, area.Geometry!.InteriorPoint.Coordinate,
                                element.Kind == DiagramKind.Terminal ? 1 : 2));
                        break;
                    }
                    case DiagramKind.Runway:
                    {
                        var line = new LineString(pts);
                        // Each runway becomes three features on one line: a wide dark casing, the
                        // light surface and a thin dashed centre line, added in that order.
                        foreach (var style in new IStyle[] { RunwayCasing, RunwayStyle, RunwayCentre })
                        {
                            var stroke = new GeometryFeature(line);
                            stroke.Styles.Add(style);
                            runways.Add(stroke);
                        }
                        var (startEnd, farEnd) = AirportDiagram.RunwayEnds(element.Label);
                        // Runway end names get priority 0, the highest, placed at the first and
                        // last points of the line.
                        if (startEnd is not null)
                            pending.Add(new PendingLabel(LabelKind.Runway, startEnd, pts[0], 0));
                        if (farEnd is not null)
                            pending.Add(new PendingLabel(LabelKind.Runway, farEnd, pts[^1], 0));
                        break;
                    }
                    case DiagramKind.Taxiway:
                    {
                        var taxiway = new GeometryFeature(new LineString(pts));
                        taxiway.Styles.Add(TaxiwayStyle);
                        taxiways.Add(taxiway);
                        // Taxiway names up to 12 characters are kept so each tier can repeat them
                        // along the line.
                        if (element.Label is { Length: <= 12 } taxiName)
                            taxiLines.Add((taxiName, pts));
                        break;
                    }
                    case DiagramKind.Gate:
                    case DiagramKind.Stand:
                    {
                        shapes.Add(Pt(pts[0], element.Kind == DiagramKind.Gate ? GateStyle : StandStyle));
                        // Gate and stand names up to 8 characters get priority 4, the lowest, and
                        // appear only in the near tier.
                        if (element.Label is { Length: <= 8 } gateName)
                            pending.Add(new PendingLabel(LabelKind.Gate, gateName, pts[0], 4));
                        break;
                    }
                }
            }
            catch (Exception)
            {
                // A malformed element is skipped rather than losing the whole diagram.
            }
        }
        // Point symbols (gates, stands, helipads) share the shapes list with filled areas and are
        // told apart by the type of their first style.
        var surfaces = shapes.Where(f => f.Styles.First() is not SymbolStyle).ToList();
        // Areas go first and runways after them, so runway strokes paint over aprons and runway
        // areas.
        _diagram.Features = surfaces.Concat(runways).ToList();
        _diagramDetail.Features = taxiways.Concat(shapes.Where(f => f.Styles.First() is SymbolStyle)).ToList();
        _diagram.FeaturesWereModified();
        _diagramDetail.FeaturesWereModified();
        Map.RefreshData();
        // Label building has its own try so a failure leaves the shapes drawn and only empties the
        // three label layers.
        try
        {
            BuildDiagramLabels(pending, taxiLines);
        }
        catch (Exception)
        {
            foreach (var layer in new[] { _labelsFar, _labelsMid, _labelsNear })
            {
                layer.Features = [];
                layer.FeaturesWereModified();
            }
        }
        Map.RefreshGraphics();
    }

    private void BuildDiagramLabels(List<PendingLabel> pending, List<(string Name, Coordinate[] Line)> taxiLines)
    {
        // Each tier is built at a resolution inside its layer's visible range: 15 within 6–40, 4
        // within 2–6, 1.2 below 2; only the near tier includes gate labels.
        var tiers = new (MemoryLayer Layer, double Resolution, bool IncludeGates, double Scale)[]
        {
            (_labelsFar, 15, false, 0.95),
            (_labelsMid, 4, false, 1.05),
            (_labelsNear, 1.2, true, 1.15),
        };
        foreach (var (layer, resolution, includeGates, scale) in tiers)
        {
            var labels = pending.Where(p => includeGates || p.Kind != LabelKind.Gate).ToList();
            foreach (var (name, line) in taxiLines)
                foreach (var at in Along(line, resolution * 260))
                    labels.Add(new PendingLabel(LabelKind.Taxiway, name, at, 3));
            // Declutter spaces labels 46 px apart; priorities run runway ends 0, airport names and
            // terminals 1, aprons and area labels 2, taxiways 3, gates, stands and helipads 4.
            layer.Features = Declutter(labels, resolution, 46).Select(l => Pt(l.At, StyleFor(l, scale))).ToList();
        }
        // All three layers are signalled only after every tier has been built.
        foreach (var layer in new[] { _labelsFar, _labelsMid, _labelsNear })
            layer.FeaturesWereModified();
    }

    private static IFeature Pt(Coordinate c, IStyle style)
    {
        var feature = new GeometryFeature(new NetTopologySuite.Geometries.Point(c));
        feature.Styles.Add(style);
        return feature;
    }

    /// <summary>
    /// Returns the viewport centre in degrees together with the current resolution in map units per
    /// pixel.
    /// </summary>
    public (double Lat, double Lon, double Resolution) ViewCentre()
    {
        var viewport = Map.Navigator.Viewport;
        var (lon, lat) = SphericalMercator.ToLonLat(viewport.CenterX, viewport.CenterY);
        return (lat, lon, viewport.Resolution);
    }

    /// <summary>Projects a lat/lon polyline, splitting it where it crosses the antimeridian.</summary>
    private static List<IFeature> Lines(IReadOnlyList<(double Lat, double Lon)> pts, IStyle style)
    {
        var result = new List<IFeature>();
        var seg = new List<Coordinate>();
        // A segment is emitted only with at least two points, so isolated points are dropped; a
        // fresh list is then started.
        void Flush()
        {
            if (seg.Count > 1)
            {
                var feature = new GeometryFeature(new LineString(seg.ToArray()));
                feature.Styles.Add(style);
                result.Add(feature);
            }
            seg = new List<Coordinate>();
        }
        (double Lat, double Lon)? prev = null;
        foreach (var p in pts)
        {
            // Skipped points leave prev unchanged, so the jump test compares against the last
            // valid point.
            if (!double.IsFinite(p.Lat) || !double.IsFinite(p.Lon)) continue;
            // Example: longitudes 179 then −179 differ by 358, more than 180, so the line is split
            // there instead of being drawn across the whole map.
            if (prev is { } last && Math.Abs(p.Lon - last.Lon) > 180)
                Flush();
            var (x, y) = SphericalMercator.FromLonLat(p.Lon, Math.Clamp(p.Lat, -85.05, 85.05));
            seg.Add(new Coordinate(x, y));
            prev = p;
        }
        Flush();
        return result;
    }

    /// <summary>
    /// A rectangle rotated 45° draws as a diamond; RotateWithMap false keeps it fixed to the screen
    /// on a rotated map.
    /// </summary>
    private static SymbolStyle AirportStyle(double scale, bool atc, bool selected) => new()
    {
        SymbolType = Mapsui.Styles.SymbolType.Rectangle,
        SymbolScale = scale,
        SymbolRotation = 45,
        RotateWithMap = false,
        Fill = new Brush(selected ? Color.FromString("#ffffff")
            : atc ? Color.FromArgb(235, 99, 169, 255) : Color.FromArgb(200, 59, 130, 246)),
        Outline = new Pen(selected ? Color.FromString("#3b82f6") : Color.FromArgb(230, 11, 17, 32), selected ? 2.5 : 1.2),
    };

    /// <summary>
    /// The selected airport is skipped in the loop and added last with a ring and a larger white
    /// symbol.
    /// </summary>
    public void SetAirports(IEnumerable<(string Icao, double Lat, double Lon, int Size, bool Atc)> airports,
        (string Icao, double Lat, double Lon)? selected)
    {
        var features = new List<IFeature>();
        foreach (var a in airports)
        {
            if (!double.IsFinite(a.Lat) || !double.IsFinite(a.Lon)) continue;
            // Matching on Icao skips every entry that shares the selected code.
            if (a.Icao == selected?.Icao) continue;
            var (x, y) = SphericalMercator.FromLonLat(a.Lon, Math.Clamp(a.Lat, -85, 85));
            var point = new PointFeature(x, y);
            point[AirportField] = a.Icao;
            // Size grows with its square root up to a cap: Size 100 gives 0.32 + 10/30 ≈ 0.65,
            // about 130 or more reaches 0.70, and negative sizes count as 0.
            point.Styles.Add(AirportStyle(0.32 + Math.Min(0.38, Math.Sqrt(Math.Max(0, a.Size)) / 30), a.Atc, false));
            features.Add(point);
        }
        if (selected is { } s && double.IsFinite(s.Lat) && double.IsFinite(s.Lon))
        {
            var (x, y) = SphericalMercator.FromLonLat(s.Lon, Math.Clamp(s.Lat, -85, 85));
            var ring = new PointFeature(x, y);
            ring.Styles.Add(_ringStyle);
            features.Add(ring);
            var point = new PointFeature(x, y);
            point[AirportField] = s.Icao;
            point.Styles.Add(AirportStyle(0.6, true, true));
            features.Add(point);
        }
        _airports.Features = features;
        _airports.FeaturesWereModified();
        Map.RefreshGraphics();
    }

    public string? HitTestAirport(Func<IEnumerable<ILayer>, MapInfo> getMapInfo)
        => getMapInfo([_airports]).Feature?[AirportField] as string;

    public void SetAtc(IEnumerable<(double Lat, double Lon)> airports)
    {
        // Points at exactly 0,0 are treated as missing and dropped.
        _atc.Features = airports
            .Where(a => double.IsFinite(a.Lat) && (a.Lat != 0 || a.Lon != 0))
            .Select(a =>
            {
                var (x, y) = SphericalMercator.FromLonLat(a.Lon, a.Lat);
                var point = new PointFeature(x, y);
                point.Styles.Add(_atcStyle);
                return point;
            })
            .ToList();
        _atc.FeaturesWereModified();
        Map.RefreshGraphics();
    }

    /// <summary>
    /// Diagram styles are static and shared by every feature of their kind across all SetDiagram
    /// calls.
    /// </summary>
    private static readonly VectorStyle ApronStyle = new()
    {
        Fill = new Brush(Color.FromString("#6b7789")),
        Outline = new Pen(Color.FromArgb(120, 71, 92, 122), 0.8),
    };
    private static readonly VectorStyle TerminalStyle = new()
    {
        Fill = new Brush(Color.FromString("#2c4a7a")),
        Outline = new Pen(Color.FromArgb(230, 99, 169, 255), 1),
    };
    private static readonly VectorStyle RunwayAreaStyle = new()
    {
        Fill = new Brush(Color.FromArgb(230, 26, 32, 44)),
        Outline = new Pen(Color.FromArgb(200, 203, 213, 225), 1),
    };
    private static readonly VectorStyle RunwayCasing = new()
    {
        Line = new Pen(Color.FromArgb(255, 12, 17, 27), 9) { PenStrokeCap = PenStrokeCap.Butt },
    };
    private static readonly VectorStyle RunwayStyle = new()
    {
        Line = new Pen(Color.FromString("#cbd5e1"), 5.5) { PenStrokeCap = PenStrokeCap.Butt },
    };
    private static readonly VectorStyle RunwayCentre = new()
    {
        Line = new Pen(Color.FromArgb(230, 255, 255, 255), 0.8) { PenStyle = PenStyle.Dash },
    };
    private static readonly VectorStyle TaxiwayStyle = new()
    {
        Line = new Pen(Color.FromArgb(210, 234, 179, 8), 1.6) { PenStrokeCap = PenStrokeCap.Round, StrokeJoin = StrokeJoin.Round },
    };
    private static readonly SymbolStyle GateStyle = new()
    {
        SymbolType = Mapsui.Styles.SymbolType.Ellipse,
        SymbolScale = 0.22,
        Fill = new Brush(Color.FromString("#60a5fa")),
        Outline = new Pen(Color.FromArgb(255, 8, 17, 31), 1),
    };
    private static readonly SymbolStyle StandStyle = new()
    {
        SymbolType = Mapsui.Styles.SymbolType.Rectangle,
        SymbolScale = 0.16,
        Fill = new Brush(Color.FromArgb(220, 148, 163, 184)),
        Outline = new Pen(Color.FromArgb(255, 8, 17, 31), 0.8),
    };

    /// <summary>
    /// A label candidate before decluttering; At is in Web Mercator and a lower Priority is kept
    /// first.
    /// </summary>
    private sealed record PendingLabel(LabelKind Kind, string Text, Coordinate At, int Priority);

    /// <summary>
    /// Chooses the label look in StyleFor; gate labels are also dropped from the far and mid tiers.
    /// </summary>
    private enum LabelKind
    {
        Runway,
        Area,
        Taxiway,
        Gate,
    }
}
