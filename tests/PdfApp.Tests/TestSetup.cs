using System;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Headless;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(PdfApp.Tests.TestSetup))]
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PdfApp.Tests;

/// <summary>Runs the real App on the headless platform, with its settings in a fresh temporary folder.</summary>
public static class TestSetup
{
    public static readonly string ConfigHome = Path.Combine(Path.GetTempPath(), "PdfApp.Tests-" + Guid.NewGuid().ToString("N"));

    // Runs before Settings is first touched. The settings folder holds a settings.ini, and an old
    // "AwraqPDF" folder waits to be moved over (SettingsTests checks the result). DISPLAY keeps the
    // single-instance name apart from a running copy of the program.
    [ModuleInitializer]
    internal static void Initialize()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", ConfigHome);
        Environment.SetEnvironmentVariable("DISPLAY", ":test-" + Guid.NewGuid().ToString("N"));
        CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.InvariantCulture;
        Directory.CreateDirectory(Path.Combine(ConfigHome, "RizmaPDF"));
        Directory.CreateDirectory(Path.Combine(ConfigHome, "AwraqPDF"));
        File.WriteAllLines(Path.Combine(ConfigHome, "RizmaPDF", "settings.ini"), ["[General]", "Zoom=1", "NewOnly=n"]);
        File.WriteAllLines(Path.Combine(ConfigHome, "AwraqPDF", "settings.ini"), ["[General]", "Zoom=2", "OldOnly=o"]);
        File.WriteAllLines(Path.Combine(ConfigHome, "AwraqPDF", "recent.txt"), ["/old/x.pdf"]);
    }

    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<App>()
        .UseSkia()
        .WithInterFont()
        .UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });
}
