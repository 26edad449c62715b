// Stands in for the WPF-UI package (not served by the registry here): only what mrucfg uses.
namespace Wpf.Ui.Appearance
{
    /// <summary>The application's colour theme; Settings keeps it in the registry as its int value.</summary>
    public enum ThemeType
    {
        Light,
        Dark
    }
}
