// Stand-in for Avalonia.Themes.Fluent2, which App.axaml uses and no package registry serves: a Styles
// that only hands on to Avalonia's own FluentTheme, so the app keeps the Fluent look and App.axaml's
// accent colours.
using Avalonia.Styling;
using Avalonia.Themes.Fluent;

namespace Avalonia.Themes.Fluent2;

public class Fluent2Theme : Styles
{
    public Fluent2Theme() => Add(new FluentTheme());
}
