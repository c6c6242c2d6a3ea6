namespace FlightScope.Core.ViewModels;

public enum FeedStatus
{
    /// <summary>
    /// State of the live data feed.
    /// </summary>
    Connecting,
    Live,
    Cached,
    Offline,
    Paused
}
