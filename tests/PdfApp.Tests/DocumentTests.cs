/*
 * End-to-end tests of MainViewModel.Open and the main window: pages rendered at screen scale,
 * closable tabs, errors for files that cannot be opened, the recent-files menu, and files handed
 * over by a second start. Files that a test writes or deletes live in the temporary folder from
 * TestSetup.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using Avalonia.VisualTree;
using PdfApp.Views;
using Xunit;

namespace PdfApp.Tests;

public class DocumentTests
{
    // Two pages of 144 x 72 points, each filled with red.
    private static readonly string Pdf = Path.Combine(AppContext.BaseDirectory, "two-pages.pdf");

    [AvaloniaFact]
    public void A_pdf_opens_in_a_closable_tab_with_its_pages_rendered_and_heads_the_recent_list()
    {
        var (window, main) = AppTests.Show();
        // A relative path checks that Open makes it absolute before it reaches the document and
        // the recent list.
        main.Open([Path.GetRelativePath(Environment.CurrentDirectory, Pdf)]);

        var document = Assert.Single(main.Documents);
        Assert.Equal(Pdf, document.Path);
        Assert.Equal(Pdf, RecentFiles.Load()[0]);
        Assert.Equal(2, document.Pages.Count);
        // 144 x 72 points at 96/72 give 192 x 96 pixels.
        Assert.Equal(new PixelSize(192, 96), document.Pages[1].PixelSize);
        // Row 48, column 96 (4 bytes a pixel) is the page's centre pixel, which must be opaque
        // red.
        using (var pixels = ((WriteableBitmap)document.Pages[1]).Lock())
            Assert.Equal(unchecked((int)0xFFFF0000), Marshal.ReadInt32(pixels.Address + 48 * pixels.RowBytes + 96 * 4));
        Assert.Same(document, window.GetVisualDescendants().OfType<DocumentView>().Single().DataContext);

        // Runs the work queued on the UI thread before the tab and its parts are looked up.
        Dispatcher.UIThread.RunJobs();
        var tab = window.GetVisualDescendants().OfType<TabItem>().Single();
        Assert.Equal("two-pages.pdf", tab.GetVisualDescendants().OfType<TextBlock>().First().Text);
        var close = tab.GetVisualDescendants().OfType<Button>().Single();
        close.Command!.Execute(close.CommandParameter);
        Assert.Empty(main.Documents);
    }

    [AvaloniaFact]
    public void A_missing_file_or_one_that_is_not_a_pdf_makes_no_tab_shows_an_error_and_leaves_the_recent_list()
    {
        var (_, main) = AppTests.Show();
        // Adding both to the recent list first shows that a failed open removes them again.
        var missing = Path.Combine(TestSetup.ConfigHome, "gone.pdf");
        var text = Path.Combine(TestSetup.ConfigHome, "text.pdf");
        File.WriteAllText(text, "not a pdf");
        RecentFiles.Add(missing);
        RecentFiles.Add(text);

        main.Open([missing, text]);

        Assert.Empty(main.Documents);
        Assert.Contains(missing, main.Error);
        Assert.Contains(text, main.Error);
        Assert.DoesNotContain(missing, RecentFiles.Load());
        Assert.DoesNotContain(text, RecentFiles.Load());
    }

    [AvaloniaFact]
    public void Open_recent_lists_the_files_reopens_one_drops_one_that_is_gone_and_clears()
    {
        var (window, main) = AppTests.Show();
        var copy = Path.Combine(TestSetup.ConfigHome, "copy.pdf");
        File.Copy(Pdf, copy, true);
        main.Open([copy]);
        Dispatcher.UIThread.RunJobs();
        var recent = window.FindControl<MenuItem>("RecentMenu")!;

        // Newest first, so the file just opened heads the menu; reopening it adds a second tab, as
        // Open does not look for a tab of the same file.
        var first = (MenuItem)recent.Items[0]!;
        Assert.Equal(copy, first.Header);
        first.Command!.Execute(first.CommandParameter);
        Assert.Equal(2, main.Documents.Count);

        File.Delete(copy);
        Dispatcher.UIThread.RunJobs();
        first = (MenuItem)recent.Items[0]!;
        first.Command!.Execute(first.CommandParameter);
        // The failed open drops the file from the list and posts a menu refill, run here before
        // the menu is checked.
        Dispatcher.UIThread.RunJobs();
        Assert.Equal(2, main.Documents.Count);
        Assert.Contains(copy, main.Error);
        Assert.DoesNotContain(recent.Items, i => i is MenuItem m && Equals(m.Header, copy));

        var clear = (MenuItem)recent.Items.Last()!;
        // The header comes from the "ClearList" resource, English here.
        Assert.Equal("Clear list", clear.Header);
        clear.Command!.Execute(null);
        Dispatcher.UIThread.RunJobs();
        Assert.Empty(RecentFiles.Load());
        // An empty list leaves only the separator and "Clear list".
        Assert.Equal(2, recent.Items.Count);
    }

    [AvaloniaFact]
    public void A_second_start_hands_its_files_to_the_running_window()
    {
        // This process owns the instance and listens as App does.
        Assert.False(SingleInstance.HandOver([]));
        // From here on, files handed over by another start reach the window's Receive.
        var (window, main) = AppTests.Show();
        SingleInstance.Listen(window.Receive);
        var folder = Directory.CreateDirectory(Path.Combine(TestSetup.ConfigHome, "second")).FullName;
        File.Copy(Pdf, Path.Combine(folder, "handed.pdf"), true);

        // DISPLAY names no display, so the second start would fail had it made a window.
        var start = new ProcessStartInfo("dotnet") { WorkingDirectory = folder };
        // The expected path below lies in the new process's folder, so the relative argument must
        // arrive resolved against that folder, not this process's working directory.
        start.ArgumentList.Add(typeof(App).Assembly.Location);
        start.ArgumentList.Add("handed.pdf");
        using var second = Process.Start(start)!;
        Assert.True(second.WaitForExit(60_000));
        Assert.Equal(0, second.ExitCode);

        // Receive posts the open to the UI thread, so jobs run in a loop for up to ten seconds
        // until a tab shows up.
        var deadline = DateTime.UtcNow.AddSeconds(10);
        while (main.Documents.Count == 0 && DateTime.UtcNow < deadline)
        {
            Dispatcher.UIThread.RunJobs();
            Thread.Sleep(50);
        }
        Assert.Equal(Path.Combine(folder, "handed.pdf"), Assert.Single(main.Documents).Path);
    }
}
