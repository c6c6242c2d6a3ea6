/*
 * Pairs fetched data with its fetch time and stale flag, and carries a rate-limit retry delay.
 */
namespace FlightScope.Core.Api;

public sealed record ApiResult<T>(T Data, DateTimeOffset FetchedAt, bool Stale);

public sealed class RateLimitedException : Exception
{
    public TimeSpan RetryAfter { get; }
    /// <summary>
    /// RetryAfter is stored as given, with no range check; the message goes to the base exception.
    /// </summary>
    public RateLimitedException(TimeSpan retryAfter, string message) : base(message) => RetryAfter = retryAfter;
}
