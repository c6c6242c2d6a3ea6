namespace FlightScope.Core.Airports;

/// <summary>
/// Single geometry element in an airport diagram: its kind, the
/// list of (X, Y) points, whether the shape is closed, and an
/// optional label.
/// </summary>
public sealed record DiagramElement(
    DiagramKind Kind,
    IReadOnlyList<(double X, double Y)> Points,
    bool Closed,
    string? Label);
