/*
 * Tests of settings and recent files without a window: moving the old settings folder, writing
 * keys into the General section, and the recent list's order, case rules and cap.
 */
using System.IO;
using Xunit;

namespace PdfApp.Tests;

public class RulesTests
{
    private static string SettingsFile => Path.Combine(Settings.Folder, "settings.ini");

    [Fact]
    public void The_old_folder_is_moved_over_with_old_settings_winning()
    {
        Assert.Equal(Path.Combine(TestSetup.ConfigHome, "RizmaPDF"), Settings.Folder);
        Assert.False(Directory.Exists(Path.Combine(TestSetup.ConfigHome, "AwraqPDF")));
        // Zoom is in both folders, 1 in the new and 2 in the old, so 2 shows the old value won;
        // each folder's own key stays.
        Assert.Equal("2", Settings.Get("Zoom"));
        Assert.Equal("n", Settings.Get("NewOnly"));
        Assert.Equal("o", Settings.Get("OldOnly"));
    }

    [Fact]
    public void Settings_put_a_new_key_into_General_and_replace_an_existing_one()
    {
        // A later section makes sure the new key lands in General, before it, and not at the end
        // of the file.
        File.AppendAllLines(SettingsFile, ["[Other]", "Beta=1"]);
        Settings.Set("Alpha", "1");
        Settings.Set("Alpha", "2");

        var lines = File.ReadAllLines(SettingsFile);
        Assert.Equal("[General]", lines[0]);
        Assert.Equal("Alpha=2", Assert.Single(lines, l => l.StartsWith("Alpha=")));
        Assert.True(System.Array.IndexOf(lines, "Alpha=2") < System.Array.IndexOf(lines, "[Other]"));
        Assert.Equal("2", Settings.Get("alpha"));
        Assert.Null(Settings.Get("Missing"));
    }

    [Fact]
    public void Recent_files_are_newest_first_without_case_duplicates_and_at_most_twenty()
    {
        File.WriteAllLines(Path.Combine(Settings.Folder, "recent.txt"), ["/x.pdf", "/X.PDF"]);
        Assert.Equal(["/x.pdf"], RecentFiles.Load());

        RecentFiles.Add("/a.pdf");
        RecentFiles.Add("/b.pdf");
        RecentFiles.Add("/A.PDF");
        // Adding "/A.PDF" replaces "/a.pdf" and moves it to the front.
        Assert.Equal(["/A.PDF", "/b.pdf", "/x.pdf"], RecentFiles.Load());

        RecentFiles.Remove("/B.pdf");
        Assert.Equal(["/A.PDF", "/x.pdf"], RecentFiles.Load());

        // 25 adds keep the newest 20, with "/24.pdf" first.
        for (var i = 0; i < 25; i++) RecentFiles.Add($"/{i}.pdf");
        var list = RecentFiles.Load();
        Assert.Equal(20, list.Count);
        Assert.Equal("/24.pdf", list[0]);

        RecentFiles.Clear();
        Assert.Empty(RecentFiles.Load());
    }
}
