/*
 * Creates and activates the main window on launch, and keeps a reference to it.
 */
using Microsoft.UI.Xaml;

namespace FlightScope;

public partial class App : Application
{
    Window? _window;

    public App() => InitializeComponent();

    protected override void OnLaunched(LaunchActivatedEventArgs args)
    {
        _window = new MainWindow();
        _window.Activate();
    }
}
