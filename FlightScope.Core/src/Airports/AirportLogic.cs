using FlightScope.Core.Api;
using FlightScope.Core.Progress;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

namespace FlightScope.Core.Airports
{
    /// <summary>
    /// Pure airport-view shaping — no IO. Builds the World list, airport detail,
    /// ATC/traffic rows and search results.
    /// </summary>
    public static class AirportLogic
    {
        /// <summary>
        /// True for a 3–4 character alphanumeric token.
        /// </summary>
        public static bool LooksLikeIcao(string s) =>
            s is { Length: >= 3 and <= 4 } && s.All(char.IsLetterOrDigit);

        /// <summary>
        /// Merges the live per-airport summary with the global airport directory
        /// into one inbound/outbound/ATC-sorted list — the World feed.
        /// </summary>
        public static List<WorldRow> BuildWorld(IEnumerable<AirportStatus> world, IReadOnlyDictionary<string, AirportInfo> info,
            AirportSort sort, int max = int.MaxValue, IEnumerable<AirportInfo>? allAirports = null, bool activeOnly = false)
        {
            var rows = new List<WorldRow>();
            foreach (var s in world ?? Array.Empty<AirportStatus>())
            {
                // Rows without an ICAO are dropped, since the ICAO is the row key and the dedup
                // key for the directory merge.
                if (s is null || string.IsNullOrWhiteSpace(s.AirportIcao))
                    continue;
                var atcList = (s.AtcFacilities ?? new List<AtcFacility>()).Where(x => x is not null).ToList();
                AirportInfo? i = null;
                if (info is not null)
                    info.TryGetValue(s.AirportIcao, out i);
                // Latitude and longitude come from the same source as a pair; only lat is checked,
                // since both are taken together.
                double? lat = i?.Latitude, lon = i?.Longitude;
                if (lat is null)
                {
                    // Without a directory position, the first controller with a finite, non-zero
                    // position stands in for the airport, so it can still be placed on the map.
                    var f = atcList.FirstOrDefault(x => double.IsFinite(x.Latitude) && (x.Latitude != 0 || x.Longitude != 0));
                    if (f is not null) { lat = f.Latitude; lon = f.Longitude; }
                }
                rows.Add(new WorldRow(
                    s.AirportIcao.Trim().ToUpperInvariant(),
                    FirstNonEmpty(s.AirportName, i?.Name, s.AirportIcao),
                    Math.Max(0, s.InboundFlightsCount),
                    Math.Max(0, s.OutboundFlightsCount),
                    atcList.Count,
                    AtcTypes(atcList),
                    lat,
                    lon));
            }
            // Panel callers may ask for only airports with live traffic/ATC (activeOnly
            // skips the merge below); the default world feed also lists every known airport.
            if (!activeOnly && allAirports is not null)
            {
                // Live rows are registered first, so a directory airport that also has live status
                // is skipped and its zero-count duplicate never appears.
                var seen = new HashSet<string>(rows.Select(r => r.Icao), StringComparer.OrdinalIgnoreCase);
                foreach (var a in allAirports)
                {
                    if (a is null || string.IsNullOrWhiteSpace(a.Icao)) continue;
                    var icao = a.Icao.Trim().ToUpperInvariant();
                    if (!seen.Add(icao)) continue;
                    double? alat = a.Latitude, alon = a.Longitude;
                    // Directory entries with both coordinates at exactly zero are treated as
                    // unknown, matching the ATC fallback above, which also ignores a 0,0 position.
                    if (alat == 0 && alon == 0) { alat = null; alon = null; }
                    rows.Add(new WorldRow(icao, FirstNonEmpty(a.Name, icao), 0, 0, 0, "", alat, alon));
                }
            }
            // Every branch ends in an ordinal ICAO tiebreak, so equal counts always sort the same
            // way between refreshes.
            IOrderedEnumerable<WorldRow> ordered = sort switch
            {
                AirportSort.Inbound => rows.OrderByDescending(r => r.Inbound).ThenByDescending(r => r.Total)
                    .ThenBy(r => r.IsQuiet).ThenBy(r => r.Icao, StringComparer.Ordinal),
                AirportSort.Outbound => rows.OrderByDescending(r => r.Outbound).ThenByDescending(r => r.Total)
                    .ThenBy(r => r.IsQuiet).ThenBy(r => r.Icao, StringComparer.Ordinal),
                AirportSort.Atc => rows.OrderByDescending(r => r.AtcCount).ThenByDescending(r => r.Total)
                    .ThenBy(r => r.Icao, StringComparer.Ordinal),
                AirportSort.Icao => rows.OrderBy(r => r.IsQuiet).ThenBy(r => r.Icao, StringComparer.Ordinal),
                _ => rows.OrderByDescending(r => r.Total).ThenBy(r => r.IsQuiet)
                    .ThenByDescending(r => r.AtcCount).ThenBy(r => r.Icao, StringComparer.Ordinal) // Busiest
            };
            // Take runs after the full sort, so max keeps the top rows by the chosen order rather
            // than the first rows merged; int.MaxValue means no cap.
            return ordered.Take(max).ToList();
        }

        /// <summary>
        /// "TOWER · GROUND" — distinct controller types badged on a World row and the
        /// airport detail pane. An unmapped numeric id falls back to a generic "ATC"
        /// chip (not hidden) so the chip agrees with a non-zero ATC count.
        /// </summary>
        public static string AtcTypes(IEnumerable<AtcFacility> atc) =>
            string.Join(" · ", atc.OrderBy(a => a.Type).Select(a => PlanLogic.AtcTypes.GetValueOrDefault(a.Type, "ATC")).Distinct());

        /// <summary>
        /// Controllers staffing this airport, ordered by type, with a "for 1h 12min" sign-on
        /// label. "for …" only for a parsable StartTime in the past; an unmapped type gets an
        /// "ATC" badge so the label matches <see cref="AtcTypes"/>.
        /// </summary>
        public static List<AtcRow> BuildAtc(IEnumerable<AtcFacility> atc, DateTimeOffset now) =>
            (atc ?? Array.Empty<AtcFacility>())
            .Where(a => a is not null)
            .OrderBy(a => a.Type)
            .Select(a =>
            {
                var detail = "";
                // A StartTime without an offset is read as UTC; a time that fails to parse, or
                // isn't before now, leaves the label empty rather than showing a negative or zero
                // duration.
                if (DateTimeOffset.TryParse(a.StartTime, CultureInfo.InvariantCulture,
                        DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var start)
                    && now > start)
                    detail = "for " + FlightProgress.FormatDuration(now - start);
                return new AtcRow(PlanLogic.AtcTypes.GetValueOrDefault(a.Type, "ATC"),
                    string.IsNullOrWhiteSpace(a.Username) ? "Controller" : a.Username, detail, a.Type);
            })
            .ToList();

        /// <summary>Flights at this airport, keyed by flightId, with distance
        /// when the airport's coordinates are known.</summary>
        public static List<AirportFlightRow> BuildFlights(IEnumerable<string> ids, IReadOnlyDictionary<string, Flight> flights,
            double? airportLat, double? airportLon, Func<Flight, string> aircraftName)
        {
            var rows = new List<AirportFlightRow>();
            // Empty and repeated ids are dropped before lookup, so a flight listed twice yields
            // one row, and ids missing from flights are skipped.
            foreach (var id in (ids ?? Array.Empty<string>()).Where(x => !string.IsNullOrEmpty(x)).Distinct())
            {
                if (!flights.TryGetValue(id, out var f))
                    continue;
                // Distance needs both airport coordinates and finite latitudes; otherwise the row
                // shows no distance and sorts last with a key of double.MaxValue, ties broken by
                // callsign.
                double? dist = airportLat is { } alat && airportLon is { } alon
                    && double.IsFinite(alat) && double.IsFinite(f.Latitude)
                    ? FlightProgress.DistanceNm(f.Latitude, f.Longitude, alat, alon)
                    : null;
                var aircraft = aircraftName(f);
                // Altitude is rounded to the nearest 100 ft, so 12,345.6 reads "12,300 ft"; an
                // AltitudeBand of 0 reads "On ground" instead.
                var alt = f.AltitudeBand == 0 ? "On ground" : $"{Math.Round(f.Altitude / 100) * 100:N0} ft";
                rows.Add(new AirportFlightRow(f.FlightId,
                    string.IsNullOrWhiteSpace(f.Callsign) ? "Unknown" : f.Callsign,
                    string.Join(" · ", new[] { aircraft, alt }.Where(x => !string.IsNullOrEmpty(x))),
                    dist is { } d ? $"{Math.Round(d):N0} nm" : "",
                    dist ?? double.MaxValue));
            }
            return rows.OrderBy(r => r.SortKey).ThenBy(r => r.Callsign, StringComparer.Ordinal).ToList();
        }

        /// <summary>"City, State, Country" detail-header line; empty when none known.
        /// Duplicates (e.g. city == state) collapse so the header doesn't read "Paris, Paris".</summary>
        public static string Location(AirportInfo? i)
        {
            if (i is null) return "";
            // Distinct is case-sensitive and exact, so "Paris" and "paris" would both remain; only
            // identical strings collapse.
            var parts = new[] { i.City, i.State, i.Country?.Name }.Where(p => !string.IsNullOrWhiteSpace(p)).Distinct();
            return string.Join(", ", parts);
        }

        /// <summary>"3D buildings · Jetbridges · …" capability chips; empty when none.</summary>
        public static string Features(AirportInfo? i)
        {
            if (i is null) return "";
            var tags = new List<string>();
            if (i.Has3dBuildings) tags.Add("3D buildings");
            if (i.HasJetbridges) tags.Add("Jetbridges");
            if (i.HasSafedockUnits) tags.Add("Safedock");
            if (i.HasTaxiwayRouting) tags.Add("Taxiway routing");
            return string.Join(" · ", tags);
        }

        /// <summary>"12.345° N, 45.678° E" for the detail header.</summary>
        public static string Coordinates(double lat, double lon) =>
            $"{Math.Abs(lat):0.000}° {(lat >= 0 ? "N" : "S")}, {Math.Abs(lon):0.000}° {(lon >= 0 ? "E" : "W")}";

        /// <summary>
        /// Matching airports for search suggestions: exact ICAO first, then an ICAO
        /// prefix, then an exact IATA and — from three chars on, so short ICAO
        /// probes don't match a city containing the letters — a name/city
        /// substring, capped at <paramref name="max"/>. Empty below two characters.
        /// </summary>
        public static List<AirportInfo> Search(IEnumerable<AirportInfo>? list, string text, int max = 5)
        {
            // A null text is treated as empty, which falls under the two-character minimum and
            // returns no results.
            text = (text ?? "").Trim();
            if (text.Length < 2 || list is null)
                return new List<AirportInfo>();
            // All candidates are ranked best-first before the cap, so prefix
            // matches can't crowd out an exact ICAO that comes later in the list.
            return list.Where(a => a is not null && (a.Icao.StartsWith(text, StringComparison.OrdinalIgnoreCase)
                || (a.Iata?.Equals(text, StringComparison.OrdinalIgnoreCase) ?? false)
                || (text.Length >= 3 && ((a.Name?.Contains(text, StringComparison.OrdinalIgnoreCase) ?? false)
                    || (a.City?.Contains(text, StringComparison.OrdinalIgnoreCase) ?? false)))))
                .OrderBy(a => a.Icao.Equals(text, StringComparison.OrdinalIgnoreCase) ? 0
                    : a.Icao.StartsWith(text, StringComparison.OrdinalIgnoreCase) ? 1
                    : (a.Iata?.Equals(text, StringComparison.OrdinalIgnoreCase) ?? false) ? 2 : 3)
                .ThenBy(a => a.Icao, StringComparer.Ordinal) // total order
                .Take(max).ToList();
        }

        /// <summary>
        /// Returns null only when every value is blank; callers in BuildWorld always pass the ICAO
        /// last, so a name is always found there.
        /// </summary>
        private static string? FirstNonEmpty(params string?[] v) => v.FirstOrDefault(x => !string.IsNullOrWhiteSpace(x));
    }

    /// <summary>
    /// One live traffic row whose fields change in place between syncs, so an
    /// <see cref="ObservableCollection{T}"/> of these can be long-lived and shared
    /// by more than one view (the Airports pane row and the floating Airport window)
    /// without re-selecting — a fresh <see cref="AirportFlightRow"/> has no change
    /// notification, so replacing the whole collection could never reach any but
    /// one of them.
    /// </summary>
    public sealed partial class TrafficItem(string flightId) : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
    {
        public string FlightId { get; } = flightId;
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty] private string callsign = "";
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty] private string detail = "";
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty] private string distance = "";

        internal void Apply(AirportFlightRow r)
        {
            // Each setter is guarded so an unchanged sync raises no PropertyChanged and bound
            // views don't redraw.
            if (Callsign != r.Callsign) Callsign = r.Callsign;
            if (Detail != r.Detail) Detail = r.Detail;
            if (Distance != r.Distance) Distance = r.Distance;
        }
    }

    public static class TrafficList
    {
        /// <summary>
        /// Brings an observable traffic collection in line with a fresh
        /// snapshot — removing gone flights, updating surviving rows' fields in place (so
        /// shared bindings keep the same <see cref="TrafficItem"/> instance), inserting new
        /// ones and moving existing ones so the collection's order still matches
        /// <paramref name="rows"/>'.
        /// </summary>
        public static void Sync(ObservableCollection<TrafficItem> target, IReadOnlyList<AirportFlightRow> rows)
        {
            var ids = new HashSet<string>(rows.Select(r => r.FlightId));
            // Removal runs backwards so RemoveAt doesn't shift the indexes still to be visited.
            for (var i = target.Count - 1; i >= 0; i--)
                if (!ids.Contains(target[i].FlightId)) target.RemoveAt(i);
            var byId = new Dictionary<string, TrafficItem>();
            // TryAdd keeps the first item when target already holds a duplicate id; the later copy
            // is never matched and stays behind the synced rows at the tail.
            foreach (var item in target) byId.TryAdd(item.FlightId, item);
            var seen = new HashSet<string>();
            var pos = 0;
            foreach (var r in rows)
            {
                // Duplicate flight ids in rows are skipped, so each id gets one TrafficItem;
                // without this the second copy would be moved again and pos would run past the
                // real item count.
                if (!seen.Add(r.FlightId)) continue;
                TrafficItem item;
                if (byId.TryGetValue(r.FlightId, out var existing))
                {
                    // The item was moved toward pos earlier in this pass or already sits at or
                    // after pos, so IndexOf finds it at pos or later; Move(cur, pos) then shifts
                    // only the unprocessed tail, keeping slots 0..pos-1 final.
                    var cur = target.IndexOf(existing);
                    if (cur != pos) target.Move(cur, pos);
                    item = existing;
                }
                else
                {
                    item = new TrafficItem(r.FlightId);
                    target.Insert(pos, item);
                }
                // Apply runs after placement for both new and existing items, so a fresh item
                // starts with empty strings and then gets its fields set through property
                // notifications.
                item.Apply(r);
                pos++;
            }
        }
    }
}
