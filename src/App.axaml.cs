/*
 * Sets up the desktop app: builds the main window around a MainViewModel, opens the command-line
 * files and starts taking files from later launches.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using PdfApp.Localization;
using PdfApp.ViewModels;
using PdfApp.Views;

namespace PdfApp;

public partial class App : Application
{
    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
        Loc.Initialize();
    }

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            var main = new MainViewModel();
            var window = new MainWindow
            {
                DataContext = main
            };
            desktop.MainWindow = window;
            main.Open(desktop.Args ?? []);
            // Listen does nothing unless this process kept the single-instance mutex; otherwise it
            // calls Receive from a pool thread, not the UI thread.
            SingleInstance.Listen(window.Receive);
        }

        base.OnFrameworkInitializationCompleted();
    }
}
