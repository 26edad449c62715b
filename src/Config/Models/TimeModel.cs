/*
 * Builds a display snapshot of a time statistics command. The constructor copies validity, ages
 * and lock state once and turns missing values into defaults. The icon, brush and text properties
 * then recompute from those stored values on every read, so setting PPSAge or GPSAge later changes
 * what they return. No change notifications are raised.
 */
using SELROVIA.Shared;
using SELROVIA.Shared.Commands;
using System.Windows.Media;

namespace SELROVIA.Config.Models
{
    public class TimeModel
    {
        public TimeModel(GetTimeStatisticsCommand cmd)
        {
            // A null tracking mode falls back to the enum's default value before the flag test.
            PPSValid = cmd.TrackingMode.GetValueOrDefault().HasFlag(TimeTrackingMode.PPS) ? "Valid" : "N/A";
            GPSValid = cmd.TrackingMode.GetValueOrDefault().HasFlag(TimeTrackingMode.GPS) ? "Valid" : "N/A";

            // Missing ages become 0, which later reads as the healthiest state: a checkmark,
            // green, and the text "0".
            PPSAge = cmd.LastPPSTime != null ? cmd.LastPPSTime.Value : 0;
            GPSAge = cmd.LastGPSTime != null ? cmd.LastGPSTime.Value : 0;
            RTCAge = cmd.LastRTCTime != null ? cmd.LastRTCTime.Value : 0;

            // A null stability reading counts as unlocked, which makes AnyIssues true.
            PPSLocked = cmd.TimeIsStable != null ? cmd.TimeIsStable.Value : false;
            RTCIssue = cmd.RTCStartupIssue;
            RTCValid = "Valid";

            // special case handling of the rtc age
            if (RTCAge == 999999)
            {
                // Only this exact age sets RTC to N/A, which turns RTCIcon into the dismiss symbol
                // and RTCColor into red.
                RTCValid = "N/A";
            }
        }

        public bool RTCIssue { get; set; }
        public bool PPSLocked { get; set; }
        /// <summary>
        /// True when time is not locked or the RTC reported a startup problem.
        /// </summary>
        public bool AnyIssues => !PPSLocked || RTCIssue;
        public string PPSValid { get; set; }
        public Wpf.Ui.Common.SymbolRegular PPSIcon
        {
            get
            {
                // Checks run in order and the first match wins: N/A with age 10000 gives
                // LocationOff, age 75 gives DismissCircle, age 30 gives Warning, and age 5 gives
                // Checkmark.
                if (PPSValid == "N/A" && PPSAge >= 10000)
                    return Wpf.Ui.Common.SymbolRegular.LocationOff48;

                if (PPSAge >= 60 && PPSAge < 10000)
                    return Wpf.Ui.Common.SymbolRegular.DismissCircle48;

                if (PPSAge >= 20 && PPSAge < 10000)
                    return Wpf.Ui.Common.SymbolRegular.Warning48;

                return Wpf.Ui.Common.SymbolRegular.Checkmark48;
            }
        }
        public SolidColorBrush PPSColor
        {
            get
            {
                // Gray needs both N/A and an age of at least 10000; otherwise an age of 60 or more
                // is red, and an age from 20 up to but not including 60 is orange.
                if (PPSValid == "N/A" && PPSAge >= 10000)
                    return Brushes.Gray;

                if (PPSAge >= 60)
                    return Brushes.Red;

                if (PPSAge >= 20)
                    return Brushes.Orange;

                return Brushes.ForestGreen;
            }
        }
        public string GPSValid { get; set; }
        public Wpf.Ui.Common.SymbolRegular GPSIcon
        {
            get
            {
                // Same ordered thresholds as PPSIcon, applied to GPSValid and GPSAge.
                if (GPSValid == "N/A" && GPSAge >= 10000)
                    return Wpf.Ui.Common.SymbolRegular.LocationOff48;

                if (GPSAge >= 60 && GPSAge < 10000)
                    return Wpf.Ui.Common.SymbolRegular.DismissCircle48;

                if (GPSAge >= 20 && GPSAge < 10000)
                    return Wpf.Ui.Common.SymbolRegular.Warning48;

                return Wpf.Ui.Common.SymbolRegular.Checkmark48;
            }
        }
        public SolidColorBrush GPSColor
        {
            get
            {
                // Same ordered thresholds as PPSColor, applied to the GPS values.
                if (GPSValid == "N/A" && GPSAge >= 10000)
                    return Brushes.Gray;

                if (GPSAge >= 60)
                    return Brushes.Red;

                if (GPSAge >= 20)
                    return Brushes.Orange;

                return Brushes.ForestGreen;
            }
        }
        public string RTCValid { get; set; }
        public Wpf.Ui.Common.SymbolRegular RTCIcon
        {
            get
            {
                // Any value other than exactly "Valid" counts as failed.
                if (RTCValid == "Valid")
                    return Wpf.Ui.Common.SymbolRegular.Checkmark48;

                return Wpf.Ui.Common.SymbolRegular.DismissCircle48;
            }
        }
        public SolidColorBrush RTCColor
        {
            get
            {
                if (RTCValid == "Valid")
                    return Brushes.ForestGreen;

                return Brushes.Red;
            }
        }

        public float PPSAge { get; set; }
        public string UIPPSAge
        {
            get
            {
                // Ages above 9999 show as N/A; other ages are rounded to whole numbers, so 12.6
                // shows as "13".
                if (PPSAge > 9999)
                    return "N/A";

                return PPSAge.ToString("0");
            }
        }
        public float GPSAge { get; set; }
        public string UIGPSAge
        {
            get
            {
                // Same cutoff and rounding as UIPPSAge.
                if (GPSAge > 9999)
                    return "N/A";

                return GPSAge.ToString("0");
            }
        }
        public float RTCAge { get; set; }
        public string UIRTCAge
        {
            get
            {
                return "";
            }
        }
    }
}
