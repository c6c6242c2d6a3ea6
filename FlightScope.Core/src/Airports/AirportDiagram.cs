namespace FlightScope.Core.Airports;

/// <summary>
/// Helpers for airport diagrams.
///
///   • <see cref="RunwayEnds"/> — split a runway reference like
///     "11L/29R" into its two ends.
/// </summary>
public static class AirportDiagram
{
    /// <summary>
    /// Splits a combined runway reference like &quot;11L/29R&quot;
    /// into its two ends. Handles single-end references gracefully.
    /// </summary>
    public static (string? End1, string? End2) RunwayEnds(string? reference)
    {
        // Null, empty or whitespace input gives (null, null).
        if (string.IsNullOrWhiteSpace(reference))
            return (null, null);
        // Trimming and dropping empties means "11L/" or " /29R" yield one end, so a single end is
        // returned as End1 with End2 null. Segments past the second are ignored.
        var parts = reference.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (parts.Length == 0)
            return (null, null);
        if (parts.Length < 2)
            return (parts[0], null);
        return (parts[0], parts[1]);
    }
}
