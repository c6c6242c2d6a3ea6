/*
 * Calls FlightScopeApi against the loopback server that every test shares. WithFaults makes chosen
 * paths answer an HTTP status, and Results and Headers change bodies and headers. Each change is
 * undone in a finally block, so later tests see the default data again.
 */
using System.Net;
using FlightScope.Core.Api;
using static FlightScope.Core.Tests.LoopbackApi;

namespace FlightScope.Core.Tests;

/// <summary>FlightScopeApi against the loopback origin.</summary>
public class ApiTests
{
    static readonly FlightScopeApi Api = new("test");

    [Theory]
    [InlineData(429, "120", 120)]
    [InlineData(503, "2", 5)]
    [InlineData(429, null, 60)]
    public async Task A_rate_limit_or_outage_throws_with_its_wait(int status, string? retryAfter, int seconds) =>
        await WithFaults(async () =>
        {
            var e = await Assert.ThrowsAsync<RateLimitedException>(() => Api.GetSessionsAsync(default));
            Assert.Equal(TimeSpan.FromSeconds(seconds), e.RetryAfter);
        }, ("sessions", status, retryAfter));

    [Fact]
    public async Task Another_status_an_error_code_or_no_result_throws()
    {
        await WithFaults(async () =>
        {
            var e = await Assert.ThrowsAsync<HttpRequestException>(() => Api.GetSessionsAsync(default));
            Assert.Equal(HttpStatusCode.NotFound, e.StatusCode);
        }, ("sessions", 404, null));
        // These calls must throw because the envelope carries a non-zero errorCode, not because of
        // the HTTP status.
        await Assert.ThrowsAsync<HttpRequestException>(() => Api.GetFlightPlanAsync("s1", "nobody", default));
        await Assert.ThrowsAsync<HttpRequestException>(() => Api.GetAtisAsync("s1", "KLAX", default));
        // A stored null gives errorCode 0 with no result, which must also throw.
        lock (Results) Results["airport?icao=KLAX&sessionId=s1&view=atis"] = null;
        try { await Assert.ThrowsAsync<HttpRequestException>(() => Api.GetAtisAsync("s1", "KLAX", default)); }
        finally { lock (Results) Results.Remove("airport?icao=KLAX&sessionId=s1&view=atis"); }
    }

    [Fact]
    public async Task The_stale_flag_and_fetch_time_reach_the_result()
    {
        var fresh = await Api.GetSessionsAsync(default);
        Assert.False(fresh.Stale);
        // The default data holds two sessions and no stale header.
        Assert.Equal(2, fresh.Data.Count);

        lock (Results)
        {
            // Answer reads Headers under the Results lock, so they are written under the same
            // lock.
            Headers["X-FlightScope-Stale"] = "1";
            Headers["X-FlightScope-Fetched-At"] = "2026-08-01T12:00:00Z";
        }
        try
        {
            var stale = await Api.GetSessionsAsync(default);
            Assert.True(stale.Stale);
            Assert.Equal(new DateTimeOffset(2026, 8, 1, 12, 0, 0, TimeSpan.Zero), stale.FetchedAt);
        }
        finally { lock (Results) Headers.Clear(); }
    }
}
