/*
 * Builds the API client, the tile client, the map controller and the view model, hands the
 * controller's map to the map control, and starts the view model's polling loop until the window
 * closes. Window events feed the view model. Minimizing pauses polling; the session picker, search
 * box, map taps and list clicks pick sessions, flights or airports; the map buttons call the
 * MapController directly. Closing cancels the loop's token and disposes both clients.
 */
using FlightScope.Core.Airports;
using FlightScope.Core.Api;
using FlightScope.Core.Map;
using FlightScope.Core.ViewModels;
using Mapsui;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace FlightScope;

/// <summary>Hosts the map control and hands every user action to the view model, which owns the
/// data and drives the map.</summary>
public sealed partial class MainWindow : Window
{
    readonly FlightScopeApi _api;
    readonly AerowayTileClient _tiles;
    readonly MapController _map = new();
    readonly CancellationTokenSource _closing = new();

    public MainViewModel ViewModel { get; }

    public MainWindow()
    {
        // The assembly version to three parts, or 1.0.0 when it has none, goes to both clients.
        var version = typeof(MainWindow).Assembly.GetName().Version?.ToString(3) ?? "1.0.0";
        _api = new FlightScopeApi(version);
        _tiles = new AerowayTileClient(version);
        ViewModel = new MainViewModel(_api, _map, _tiles);
        InitializeComponent();
        MapView.Map = _map.Map;
        // Taps on the map reach MapView_Info.
        MapView.Info += MapView_Info;
        TrafficBar.SelectedItem = InboundTab;
        // The picker shows the session the view model follows once the sessions have loaded.
        ViewModel.Sessions.CollectionChanged += (_, _) => SessionBox.SelectedItem ??= ViewModel.CurrentSession;
        AppWindow.Changed += AppWindow_Changed;
        Closed += MainWindow_Closed;
        // Started without awaiting, since a constructor cannot await; RunAsync handles the end of
        // the loop.
        _ = RunAsync();
    }

    async Task RunAsync()
    {
        // Closing cancels the token. The OperationCanceledException from the delay, including
        // TaskCanceledException, which derives from it, ends the loop quietly.
        try { await ViewModel.RunAsync(_closing.Token); }
        catch (OperationCanceledException) { }
    }

    public static bool HasText(string? text) => !string.IsNullOrEmpty(text);

    /// <summary>
    /// Hides an element when the value is true.
    /// </summary>
    public static Visibility Not(bool value) => value ? Visibility.Collapsed : Visibility.Visible;

    /// <summary>
    /// Hides an element for null or empty text.
    /// </summary>
    public static Visibility Vis(string? text) => string.IsNullOrEmpty(text) ? Visibility.Collapsed : Visibility.Visible;

    void AppWindow_Changed(AppWindow sender, AppWindowChangedEventArgs args)
    {
        // Only presenter or size changes re-check the state. Minimized pauses polling, and any
        // other state resumes it.
        if (args.DidPresenterChange || args.DidSizeChange)
            ViewModel.Paused = sender.Presenter is OverlappedPresenter { State: OverlappedPresenterState.Minimized };
    }

    void MainWindow_Closed(object sender, WindowEventArgs args)
    {
        // The loop's token is cancelled before the clients it uses are disposed.
        _closing.Cancel();
        _api.Dispose();
        _tiles.Dispose();
    }

    /// <summary>
    /// An item that is not a Session becomes null, which ChooseSessionAsync ignores.
    /// </summary>
    async void SessionBox_SelectionChanged(object sender, SelectionChangedEventArgs e) =>
        await ViewModel.ChooseSessionAsync(((ComboBox)sender).SelectedItem as Session);

    void SearchBox_TextChanged(AutoSuggestBox sender, AutoSuggestBoxTextChangedEventArgs args)
    {
        // Only typing searches, so text set by choosing a suggestion does not run the search
        // again.
        if (args.Reason == AutoSuggestionBoxTextChangeReason.UserInput) ViewModel.Search(sender.Text);
    }

    async void SearchBox_QuerySubmitted(AutoSuggestBox sender, AutoSuggestBoxQuerySubmittedEventArgs args)
    {
        // Submitting without a chosen suggestion takes the first one. With no suggestions nothing
        // happens.
        if ((args.ChosenSuggestion as FlightSuggestion ?? ViewModel.Suggestions.FirstOrDefault()) is { } suggestion)
            await ViewModel.ChooseAsync(suggestion);
    }

    /// <summary>A tap selects the flight under it, else opens the airport under it.</summary>
    async void MapView_Info(object? sender, MapInfoEventArgs e)
    {
        // A flight under the tap wins over an airport.
        if (_map.HitTest(e.GetMapInfo) is { } flightId) await ViewModel.SelectFlightAsync(flightId);
        else if (_map.HitTestAirport(e.GetMapInfo) is { } icao) await ViewModel.OpenAirportAsync(icao);
    }

    async void AtcList_ItemClick(object sender, ItemClickEventArgs e) =>
        await ViewModel.OpenAirportAsync(((AtcAirport)e.ClickedItem).Airport);

    async void WorldList_ItemClick(object sender, ItemClickEventArgs e) =>
        await ViewModel.OpenAirportAsync(((WorldRow)e.ClickedItem).Icao);

    async void Traffic_ItemClick(object sender, ItemClickEventArgs e) =>
        await ViewModel.SelectFlightAsync(((TrafficItem)e.ClickedItem).FlightId);

    /// <summary>
    /// SelectedIndex is -1 when nothing is selected, and Math.Max maps that to the first sort.
    /// </summary>
    void WorldSort_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // The picker lists the sorts in the order of AirportSort.
        ViewModel.WorldSort = (AirportSort)Math.Max(0, ((ComboBox)sender).SelectedIndex);
    }

    void TrafficBar_SelectionChanged(SelectorBar sender, SelectorBarSelectionChangedEventArgs args)
    {
        // Any tab other than Inbound shows the outbound list.
        var inbound = sender.SelectedItem == InboundTab;
        InboundList.Visibility = inbound ? Visibility.Visible : Visibility.Collapsed;
        OutboundList.Visibility = inbound ? Visibility.Collapsed : Visibility.Visible;
    }

    async void CloseDetails_Click(object sender, RoutedEventArgs e) => await ViewModel.SelectFlightAsync(null);

    async void CloseAirport_Click(object sender, RoutedEventArgs e) => await ViewModel.OpenAirportAsync(null);

    void ZoomIn_Click(object sender, RoutedEventArgs e) => _map.ZoomIn();

    void ZoomOut_Click(object sender, RoutedEventArgs e) => _map.ZoomOut();

    void ResetView_Click(object sender, RoutedEventArgs e) => _map.ResetView();

    /// <summary>
    /// An undetermined toggle counts as off.
    /// </summary>
    void Satellite_Click(object sender, RoutedEventArgs e) => _map.SetSatellite(SatelliteToggle.IsChecked == true);

    /// <summary>
    /// Passes true unless the light toggle is checked.
    /// </summary>
    void Theme_Click(object sender, RoutedEventArgs e) => _map.ApplyTheme(LightToggle.IsChecked != true);

    async void PlaceNames_Click(object sender, RoutedEventArgs e)
    {
        _map.ShowPlaceNames = PlaceNamesToggle.IsChecked == true;
        // Refreshes at once rather than waiting for the next viewport change.
        await ViewModel.RefreshViewAsync();
    }
}
