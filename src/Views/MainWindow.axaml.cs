using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using PdfApp.Localization;
using PdfApp.ViewModels;

namespace PdfApp.Views;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
    }

    private MainViewModel Main => (MainViewModel)DataContext!;

    /// <summary>Files handed over by a second start; called on a pool thread by SingleInstance.</summary>
    public void Receive(IReadOnlyList<string> paths) => Dispatcher.UIThread.Post(() =>
    {
        Main.Open(paths);
        if (WindowState == WindowState.Minimized) WindowState = WindowState.Normal;
        Activate();
    });

    protected override void OnDataContextChanged(System.EventArgs e)
    {
        base.OnDataContextChanged(e);
        if (DataContext is not MainViewModel main) return;
        main.PropertyChanged += (_, args) =>
        {
            // Posted, so that a click on a recent entry ends (and closes the menu) before the
            // entries are replaced.
            if (args.PropertyName == nameof(MainViewModel.Recent)) Dispatcher.UIThread.Post(FillRecent);
        };
        FillRecent();
    }

    // Open recent: one item a file, then a separator and "Clear list".
    private void FillRecent()
    {
        RecentMenu.Items.Clear();
        foreach (var path in Main.Recent)
            RecentMenu.Items.Add(new MenuItem { Header = path, Command = Main.OpenRecentCommand, CommandParameter = path });
        RecentMenu.Items.Add(new Separator());
        var clear = new MenuItem { Command = Main.ClearRecentCommand };
        clear.Bind(MenuItem.HeaderProperty, clear.GetResourceObservable("ClearList"));
        RecentMenu.Items.Add(clear);
    }

    private async void OpenClick(object? sender, RoutedEventArgs e)
    {
        var files = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            AllowMultiple = true,
            FileTypeFilter = [new FilePickerFileType(Loc.Get("PdfFiles")) { Patterns = ["*.pdf"] }],
        });
        Main.Open(files.Select(f => f.TryGetLocalPath()).Where(p => p != null));
    }
}
