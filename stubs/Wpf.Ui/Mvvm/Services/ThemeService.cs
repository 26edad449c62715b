// Stands in for the WPF-UI package (not served by the registry here): only what mrucfg uses.
using System.Windows;
using System.Windows.Media;
using Wpf.Ui.Appearance;

namespace Wpf.Ui.Mvvm.Services
{
    /// <summary>
    /// Switches the application between light and dark by replacing a few brushes in
    /// Application.Current.Resources; the windows take them through DynamicResource under the
    /// keys below, so they repaint at once. Until SetTheme is first called the dark brushes are
    /// in place, the theme Settings falls back to.
    /// </summary>
    public class ThemeService
    {
        private const string WindowBackgroundBrush = "WindowBackgroundBrush";
        private const string WindowForegroundBrush = "WindowForegroundBrush";
        private const string PanelBackgroundBrush = "PanelBackgroundBrush";
        private const string BorderBrush = "BorderBrush";
        private const string AccentBrush = "AccentBrush";

        /// <summary>
        /// One theme for the whole application, whichever instance set it.
        /// </summary>
        private static ThemeType current = ThemeType.Dark;
        private static bool applied;

        public ThemeService()
        {
            if (!applied)
            {
                SetTheme(current);
            }
        }

        public ThemeType GetTheme()
        {
            return current;
        }

        public void SetTheme(ThemeType theme)
        {
            var resources = Application.Current.Resources;
            if (theme == ThemeType.Light)
            {
                resources[WindowBackgroundBrush] = Frozen(Color.FromRgb(0xF3, 0xF3, 0xF3));
                resources[WindowForegroundBrush] = Frozen(Color.FromRgb(0x1A, 0x1A, 0x1A));
                resources[PanelBackgroundBrush] = Frozen(Color.FromRgb(0xFF, 0xFF, 0xFF));
                resources[BorderBrush] = Frozen(Color.FromRgb(0xD0, 0xD0, 0xD0));
                resources[AccentBrush] = Frozen(Color.FromRgb(0x00, 0x5F, 0xB8));
            }
            else
            {
                resources[WindowBackgroundBrush] = Frozen(Color.FromRgb(0x20, 0x20, 0x20));
                resources[WindowForegroundBrush] = Frozen(Color.FromRgb(0xF0, 0xF0, 0xF0));
                resources[PanelBackgroundBrush] = Frozen(Color.FromRgb(0x2D, 0x2D, 0x2D));
                resources[BorderBrush] = Frozen(Color.FromRgb(0x45, 0x45, 0x45));
                resources[AccentBrush] = Frozen(Color.FromRgb(0x60, 0xCD, 0xFF));
            }
            current = theme;
            applied = true;
        }

        private static SolidColorBrush Frozen(Color color)
        {
            var brush = new SolidColorBrush(color);
            brush.Freeze();
            return brush;
        }
    }
}
