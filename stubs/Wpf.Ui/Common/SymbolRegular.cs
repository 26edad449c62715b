// Stands in for the WPF-UI package (not served by the registry here): only what mrucfg uses.
namespace Wpf.Ui.Common
{
    /// <summary>The icons the models pick for their status displays.</summary>
    public enum SymbolRegular
    {
        LocationOff48,
        DismissCircle48,
        Warning48,
        Checkmark48,
        ErrorCircle24,
        Alert24,
        QuestionCircle24,
        CheckmarkCircle24
    }
}
