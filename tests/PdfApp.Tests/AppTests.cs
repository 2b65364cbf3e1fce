/*
 * Headless UI tests of the main window: Show builds and shows a window over a fresh MainViewModel,
 * Item finds a menu entry by its header, and Click runs that entry's command directly. The tests
 * check the menu built from the texts and the language rules, where the setting wins over the
 * system UI culture and the Language menu switches the texts and saves the choice.
 */
using System.Globalization;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.VisualTree;
using PdfApp.Localization;
using PdfApp.ViewModels;
using PdfApp.Views;
using Xunit;

namespace PdfApp.Tests;

public class AppTests
{
    // As App does it: a MainWindow with a MainViewModel.
    internal static (MainWindow, MainViewModel) Show()
    {
        var main = new MainViewModel();
        var window = new MainWindow { DataContext = main };
        window.Show();
        return (window, main);
    }

    /// <summary>
    /// Searches the logical tree, which also holds the items of submenus; Equals compares headers
    /// as objects, and First throws when no entry matches.
    /// </summary>
    internal static MenuItem Item(Window window, string header) =>
        window.GetLogicalDescendants().OfType<MenuItem>().First(m => Equals(m.Header, header));

    private static void Click(Window window, string header)
    {
        var item = Item(window, header);
        item.Command!.Execute(item.CommandParameter);
    }

    [AvaloniaFact]
    public void The_main_window_starts_with_its_themed_menu_and_texts()
    {
        var (window, _) = Show();

        Assert.Equal("RizmaPDF", window.Title);
        var menu = window.GetLogicalDescendants().OfType<Menu>().Single();
        // Visual children exist only once a theme has applied the menu's template.
        Assert.NotEmpty(menu.GetVisualChildren());
        Assert.Equal(["File", "Language"], menu.Items.Cast<MenuItem>().Select(m => m.Header));
        Assert.Equal(["Open…", "Open recent"], Item(window, "File").Items.Cast<MenuItem>().Select(m => m.Header));
    }

    [AvaloniaFact]
    public void The_language_comes_from_the_setting_else_the_system_and_the_menu_switches_and_saves_it()
    {
        var (window, _) = Show();
        var file = window.GetLogicalDescendants().OfType<Menu>().Single().Items.Cast<MenuItem>().First();
        try
        {
            Settings.Set("Language", "ar");
            Loc.Initialize();
            Assert.Equal("ملف", file.Header);
            Assert.Equal(FlowDirection.RightToLeft, window.FlowDirection);

            // An unknown code gives English and left-to-right.
            Settings.Set("Language", "xx");
            Loc.Initialize();
            Assert.Equal("File", file.Header);
            Assert.Equal(FlowDirection.LeftToRight, window.FlowDirection);

            // An empty setting hands the choice to the system UI culture, here Arabic.
            Settings.Set("Language", "");
            CultureInfo.CurrentUICulture = new CultureInfo("ar-EG");
            Loc.Initialize();
            Assert.Equal("ملف", file.Header);

            Click(window, "English");
            Assert.Equal("File", file.Header);
            Assert.Equal("en", Settings.Get("Language"));

            Click(window, "العربية");
            Assert.Equal("ملف", file.Header);
            Assert.Equal(FlowDirection.RightToLeft, window.FlowDirection);
            Assert.Equal("ar", Settings.Get("Language"));
        }
        finally
        {
            // Puts the culture and language back, so later tests, which run one at a time, see
            // English texts.
            CultureInfo.CurrentUICulture = CultureInfo.InvariantCulture;
            Loc.SetLanguage("en");
        }
    }
}
