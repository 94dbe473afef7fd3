/*
 * Edits a duration stored as a "value|Unit" string, such as "5|Days", through a numeric text box
 * and a unit combo box, and converts such strings to and from TimeSpan. Changes to the bindable
 * Duration property flow into the controls through OnDurationChanged. Text or unit edits flow back
 * through OnValueChanged and SetDurationFromEditor. The shared _isUpdatingDuration flag keeps the
 * editor's own writes from being echoed back into the text box, while static helpers parse the
 * string with fallbacks of 0 and Days and scale values by seconds per unit.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MineTro.Utils;

namespace MineTro.Wpf.Controls
{
    /// <summary>
    /// DurationEditor.xaml 的交互逻辑
    /// </summary>
    public partial class DurationEditor : UserControl
    {
        private const string DEFAULT_DURATION = "0|Days";

        private static readonly string[] UNITS = { "Minutes", "Hours", "Days", "Weeks", "Months", "Years" };
        /// <summary>
        /// Seconds per unit, index-aligned with UNITS; a month counts as 30 days and a year as 365.
        /// </summary>
        private static readonly double[] FACTORS = { 60, 60 * 60, 60 * 60 * 24, 60 * 60 * 24 * 7, 60 * 60 * 24 * 30, 60 * 60 * 24 * 365 };

        #region Duration Property
        /// <summary>
        /// Binds two-way by default, so edits written through SetDurationFromEditor reach the bound
        /// source without the binding having to ask for it.
        /// </summary>
        public static DependencyProperty DurationProperty = DependencyProperty.Register("Duration",
            typeof(string),
            typeof(DurationEditor),
            new FrameworkPropertyMetadata(DEFAULT_DURATION,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                new PropertyChangedCallback((d, e) =>
                {
                    ((DurationEditor)d).OnDurationChanged();
                })));

        public string Duration
        {
            get { return (string)GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }
        #endregion

        public static string GetDurationUnit(string s)
        {
            // Returns the text after a single '|' when it names a known unit; a missing separator,
            // extra separators or an unknown unit all give Days, e.g. "2|Fortnights" gives Days.
            if (!string.IsNullOrEmpty(s))
            {
                string[] result = s.Split('|');
                if (result.Length == 2)
                {
                    string unit = result[1].Trim();
                    if (UNITS.IndexOf(unit) >= 0)
                    {
                        return unit;
                    }
                }
            }
            return UNITS[2];
        }

        /// <summary>
        /// get value of timespan, its unit is unit parameter
        /// </summary>
        public static double GetValueFromTimeSpan(TimeSpan timeSpan, string unit)
        {
            int index = UNITS.IndexOf(unit);
            if (index < 0)
            {
                return 0;
            }
            double factor = FACTORS[index];
            // Example: 90 minutes in Hours is 5400 / 3600 = 1.5; results are rounded to two
            // decimals.
            return Math.Round(timeSpan.TotalSeconds / factor, 2);
        }

        /// <summary>
        /// transfer string, such as 5|Days, to TimeSpan
        /// </summary>
        public static TimeSpan GetTimeSpanOfDuration(string duration)
        {
            double value;
            string unit;
            ParseDuration(duration, out value, out unit);
            return GetTimeSpanOfDuration(value, unit);
        }

        public static TimeSpan GetTimeSpanOfDuration(double value, string unit)
        {
            // Example: 5 and Days give 5 × 86400 = 432000 seconds.
            double factor = FACTORS[UNITS.IndexOf(unit)];
            return TimeSpan.FromSeconds(value * factor);
        }

        private static void ParseDuration(string s, out double v, out string unit)
        {
            // These defaults stay when the string is empty or malformed or the number fails to
            // parse, but the unit is resolved separately, so "3|Fortnights" yields 3 Days and
            // "x|Hours" yields 0 Hours.
            v = 0;
            unit = UNITS[2];
            if (string.IsNullOrEmpty(s))
            {
                return;
            }

            unit = GetDurationUnit(s);
            string[] results = s.Split('|');
            if (results.Length != 2)
            {
                return;
            }
            if (!double.TryParse(results[0], out v))
            {
                return;
            }
        }

        /// <summary>
        /// Set only while this control writes Duration itself, so OnDurationChanged does not
        /// reformat the text box the user is typing in; that rewrite would raise TextChanged again.
        /// </summary>
        private bool _isUpdatingDuration;

        public DurationEditor()
        {
            InitializeComponent();
        }

        private void SetDurationFromEditor(string value)
        {
            _isUpdatingDuration = true;
            try
            {
                Duration = value;
            }
            finally
            {
                _isUpdatingDuration = false;
            }
        }

        private void cbUnit_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            OnValueChanged();
        }

        private void OnDurationChanged()
        {
            if (_isUpdatingDuration)
            {
                return;
            }
            string s = Duration;
            double d;
            string unit;
            ParseDuration(s, out d, out unit);
            // Two decimals with group separators, e.g. "1234|Hours" shows 1,234.00.
            tbValue.Text = d.ToString("#,##0.00");

            SelectUnit(unit);
        }

        private void SelectUnit(string unit)
        {
            foreach (DurationUnitItem item in cbUnit.Items)
            {
                if (item.Key == unit)
                {
                    cbUnit.SelectedItem = item;
                    return;
                }
            }
            // No item with that Key leaves no unit selected.
            cbUnit.SelectedItem = null;
        }

        public static double GetDurationValue(string duration)
        {
            // Unlike ParseDuration, expects a non-null string and ignores the unit; malformed or
            // unparseable input gives 0.
            string[] results = duration.Split('|');
            if (results.Length != 2)
            {
                return 0;
            }

            double d;
            if (!double.TryParse(results[0], out d))
            {
                return 0;
            }
            return d;
        }

        public static string GetDurationStringValue(double value, string unit)
        {
            // Produces the format ParseDuration reads, e.g. 1.5 and Hours give "1.50|Hours".
            return string.Format("{0}|{1}", value.ToString("#,##0.00"), unit);
        }

        private void OnValueChanged()
        {
            // Guards against the handlers firing before tbValue has been created.
            if (tbValue == null)
            {
                return;
            }

            double d;
            if (!double.TryParse(tbValue.Text, out d))
            {
                // Unparseable text resets Duration to "0|Days" while leaving the typed text in
                // place, because the flag suppresses OnDurationChanged.
                SetDurationFromEditor(DEFAULT_DURATION);
                return;
            }
            if (cbUnit.SelectedItem != null)
            {
                SetDurationFromEditor(GetDurationStringValue(d, ((DurationUnitItem)cbUnit.SelectedItem).Key));
            }
            else
            {
                // With no unit selected an empty string is stored, which the parsers read as 0
                // Days.
                SetDurationFromEditor(String.Empty);
            }
        }

        /// <summary>
        /// Every text change recomputes Duration from the current text and selected unit.
        /// </summary>
        [DoNotObfuscate]
        private void tbValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            OnValueChanged();
        }
    }
}
