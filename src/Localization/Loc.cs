using System.Collections.Generic;
using System.Globalization;
using Avalonia;
using Avalonia.Media;

namespace PdfApp.Localization;

/// <summary>UI texts in English and Arabic, put into the application resources under their keys,
/// where the views take them as DynamicResource; "FlowDirection" turns the window right-to-left.</summary>
public static class Loc
{
    // Key: English, Arabic.
    private static readonly Dictionary<string, string[]> Texts = new()
    {
        ["File"] = ["File", "ملف"],
        ["Open"] = ["Open…", "فتح…"],
        ["OpenRecent"] = ["Open recent", "فتح ملف حديث"],
        ["ClearList"] = ["Clear list", "مسح القائمة"],
        ["Language"] = ["Language", "اللغة"],
        ["PdfFiles"] = ["PDF documents", "مستندات PDF"],
        ["CannotOpen"] = ["Cannot open {0}", "تعذّر فتح {0}"],
    };

    /// <summary>"en" or "ar".</summary>
    public static string Language { get; private set; } = "en";

    /// <summary>The "Language" setting when set, else the system UI language; anything but Arabic gives
    /// English.</summary>
    public static void Initialize()
    {
        var code = Settings.Get("Language");
        Apply(string.IsNullOrEmpty(code) ? CultureInfo.CurrentUICulture.TwoLetterISOLanguageName : code);
    }

    /// <summary>Switches the texts at once and saves the choice.</summary>
    public static void SetLanguage(string code)
    {
        Apply(code);
        Settings.Set("Language", Language);
    }

    public static string Get(string key) => Texts[key][Language == "ar" ? 1 : 0];

    private static void Apply(string code)
    {
        Language = code == "ar" ? "ar" : "en";
        var resources = Application.Current!.Resources;
        foreach (var key in Texts.Keys) resources[key] = Get(key);
        resources["FlowDirection"] = Language == "ar" ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
    }
}
