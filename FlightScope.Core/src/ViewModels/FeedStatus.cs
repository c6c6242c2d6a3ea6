/*
 * Declares five feed states, from Connecting through Paused, as enum values.
 */
namespace FlightScope.Core.ViewModels;

public enum FeedStatus
{
    Connecting,
    Live,
    Cached,
    Offline,
    Paused
}
