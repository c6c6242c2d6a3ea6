using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text.Json;
using FlightScope.Core.Api;
using FlightScope.Core.Map;
using FlightScope.Core.ViewModels;
using Mapsui.Layers;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FlightScope.Core.Tests;

/// <summary>
/// The one loopback origin of the test run: FlightScopeApi reads FLIGHTSCOPE_API_BASE once per
/// process, so it is set before any test runs. Answers come from <see cref="Results"/> inside the
/// API's envelope (errorCode 4 for a path it lacks); <see cref="Faults"/> turns a path into an HTTP error.
/// </summary>
static class LoopbackApi
{
    public static readonly Dictionary<string, object?> Results = new();
    public static readonly Dictionary<string, (int Status, string? RetryAfter)> Faults = new();
    public static readonly Dictionary<string, string> Headers = new();
    static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    [ModuleInitializer]
    internal static void Start()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        Environment.SetEnvironmentVariable("FLIGHTSCOPE_API_BASE", $"http://127.0.0.1:{port}/");
        TestData.Load();
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                var context = await listener.GetContextAsync();
                Answer(context);
            }
        });
    }

    static void Answer(HttpListenerContext context)
    {
        var path = context.Request.RawUrl!["/api/".Length..];
        var response = context.Response;
        byte[] body = [];
        lock (Results)
        {
            foreach (var (name, value) in Headers) response.AddHeader(name, value);
            if (Faults.TryGetValue(path, out var fault))
            {
                response.StatusCode = fault.Status;
                if (fault.RetryAfter is { } retry) response.AddHeader("Retry-After", retry);
            }
            else
            {
                var found = Results.TryGetValue(path, out var result);
                body = JsonSerializer.SerializeToUtf8Bytes(new { errorCode = found ? 0 : 4, result }, Json);
            }
        }
        response.ContentType = "application/json";
        response.OutputStream.Write(body);
        response.Close();
    }

    /// <summary>Runs a test with some paths answering an HTTP error.</summary>
    public static async Task WithFaults(Func<Task> test, params (string Path, int Status, string? RetryAfter)[] faults)
    {
        lock (Results) foreach (var f in faults) Faults[f.Path] = (f.Status, f.RetryAfter);
        try { await test(); }
        finally { lock (Results) Faults.Clear(); }
    }

    /// <summary>The program's joining, as the window makes it, after its first poll.</summary>
    public static async Task<(MainViewModel Vm, MapController Map)> Polled()
    {
        var map = new MapController();
        var vm = new MainViewModel(new FlightScopeApi("test"), map, new AerowayTileClient("test"));
        await vm.PollAsync();
        return (vm, map);
    }

    public static List<Mapsui.IFeature> Features(this MapController map, string layer) =>
        ((MemoryLayer)map.Map.Layers.FindLayer(layer).Single()).Features.ToList();
}
