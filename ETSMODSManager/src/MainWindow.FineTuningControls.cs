/*
 * Builds the rows of a fine-tuning settings page: section headings, switch rows and slider rows,
 * each followed by a thin divider. Each switch or slider is registered in a shared dictionary
 * under FineKey(section, key). It takes its starting value from ReadFineBoolean or ReadFineNumber,
 * writes changes back with SetFineValue and asks for a save through ScheduleFineTuningSave.
 * Sliders convert between stored and displayed units with a storage multiplier and show a
 * formatted value label. The slider control is restyled and sits over a drawn track whose progress
 * bar follows its value.
 */
#pragma warning disable 1591

    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Controls.Primitives;

    internal sealed partial class MainWindow : System.Windows.Window
    {
        /// <summary>
        /// Adds only a heading and a 1-pixel divider; no setting is read or registered here.
        /// </summary>
        private void AddFineSection(StackPanel host, string title)
        {
            var label = MakePageText(title, 12, true, Color.FromRgb(154, 150, 155));
            label.Margin = new Thickness(0, 21, 0, 8);
            host.Children.Add(label);
            host.Children.Add(new Border { Height = 1, Background = new SolidColorBrush(Color.FromRgb(48, 46, 46)), Margin = new Thickness(0, 0, 0, 2) });
        }

        private void AddFineToggle(StackPanel host, string key, string section, string title, string description, bool defaultValue)
        {
            var titleLabel = MakePageText(title, 13, true, Color.FromRgb(224, 222, 222));
            var descLabel = MakePageText(description, 11, false, Color.FromRgb(142, 139, 139));
            descLabel.TextWrapping = System.Windows.TextWrapping.Wrap;

            var toggle = CreatePreferenceSwitch();
            // The initial value is set before the Checked and Unchecked handlers are attached, so
            // loading it neither writes back nor schedules a save.
            toggle.IsChecked = ReadFineBoolean(section, key, defaultValue);
            fineTuningSwitches[FineKey(section, key)] = toggle;
            // Unlike the slider's update, these handlers do not check loadingFineTuning, so any
            // later programmatic change to IsChecked also schedules a save.
            toggle.Checked += delegate { SetFineValue(section, key, true); ScheduleFineTuningSave(); };
            toggle.Unchecked += delegate { SetFineValue(section, key, false); ScheduleFineTuningSave(); };

            host.Children.Add(CreatePreferenceSwitchRow(titleLabel, descLabel, toggle));
            host.Children.Add(new Border { Height = 1, Background = new SolidColorBrush(Color.FromRgb(48, 46, 46)) });
        }

        /// <summary>
        /// minimum and maximum are in displayed units, and the displayed value is the stored value
        /// times storageMultiplier; for example, with a multiplier of 1000, a stored 0.25 shows as
        /// 250 and, with unit "ms", reads "250 ms".
        /// </summary>
        private void AddFineSlider(StackPanel host, string key, string section, string title, double minimum, double maximum, string unit, double storageMultiplier, int decimals, string description = "")
        {
            var grid = new Grid { Height = 48 };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(64) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(245) });

            var labels = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            labels.Children.Add(MakePageText(title, 13, true, Color.FromRgb(224, 222, 222)));
            if (!string.IsNullOrWhiteSpace(description))
                labels.Children.Add(MakePageText(description, 11, false, Color.FromRgb(142, 139, 139)));
            Grid.SetColumn(labels, 0);
            grid.Children.Add(labels);

            var value = MakePageText("", 12, false, Color.FromRgb(157, 153, 159));
            value.HorizontalAlignment = HorizontalAlignment.Right;
            value.VerticalAlignment = VerticalAlignment.Center;
            value.Margin = new Thickness(0, 0, 12, 0);
            Grid.SetColumn(value, 1);
            grid.Children.Add(value);

            Slider slider;
            Action updateTrack;
            var sliderTrackHost = CreateFineSliderHost(minimum, maximum, out slider, out updateTrack);

            // The fallback is minimum divided by the multiplier, so a missing setting lands at the
            // slider's lowest point once converted back.
            double stored = ReadFineNumber(section, key, minimum / storageMultiplier);
            // The converted value is clamped to the slider range; for example, with a range of 0
            // to 500 and a multiplier of 1000, a stored 0.8 becomes 800 and is shown as 500.
            slider.Value = Math.Max(minimum, Math.Min(maximum, stored * storageMultiplier));
            fineTuningSliders[FineKey(section, key)] = slider;
            fineTuningValueLabels[FineKey(section, key)] = value;

            Action update = delegate
            {
                value.Text = FormatFineSliderValue(slider.Value, unit, decimals);
                SetFineValue(section, key, slider.Value / storageMultiplier);
                updateTrack();
                // While loadingFineTuning is set, value changes caused by loading refresh the
                // label and the stored value but do not schedule a save.
                if (!loadingFineTuning) ScheduleFineTuningSave();
            };

            slider.ValueChanged += delegate { update(); };
            // The first update runs immediately, so the label appears at once and SetFineValue
            // receives the clamped value rather than the raw stored one.
            update();

            Grid.SetColumn(sliderTrackHost, 2);
            grid.Children.Add(sliderTrackHost);
            host.Children.Add(grid);
            host.Children.Add(new Border { Height = 1, Background = new SolidColorBrush(Color.FromRgb(48, 46, 46)) });
        }

        /// <summary>
        /// The fine slider: a 3-pixel track, the progress bar over it and the slider on top, in a
        /// 28-pixel host where a click jumps to the pointer. updateTrack sizes the progress bar to
        /// the slider's value.
        /// </summary>
        private static Grid CreateFineSliderHost(double minimum, double maximum, out Slider slider, out Action updateTrack)
        {
            var sliderTrackHost = new Grid { Height = 28, VerticalAlignment = VerticalAlignment.Center, ClipToBounds = false };
            var sliderTrack = new Border
            {
                Height = 3,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(9, 0, 9, 0),
                Background = new SolidColorBrush(Color.FromRgb(54, 51, 57)),
                CornerRadius = new CornerRadius(2),
                IsHitTestVisible = false
            };
            var sliderTrackProgress = new Border
            {
                Width = 0,
                Height = 3,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(9, 0, 0, 0),
                Background = new SolidColorBrush(Color.FromRgb(161, 86, 204)),
                CornerRadius = new CornerRadius(2),
                IsHitTestVisible = false
            };
            sliderTrackHost.Children.Add(sliderTrack);
            sliderTrackHost.Children.Add(sliderTrackProgress);

            var created = new Slider
            {
                Minimum = minimum,
                Maximum = maximum,
                Height = 28,
                VerticalAlignment = VerticalAlignment.Center,
                FocusVisualStyle = null,
                Foreground = Brushes.Transparent,
                Background = Brushes.Transparent,
                IsMoveToPointEnabled = true,
                Template = CreateFineSliderTemplate()
            };
            // Grid children added later draw on top, so the slider lies above the track and
            // progress bar, which ignore hit testing.
            sliderTrackHost.Children.Add(created);
            EnableTrackJumpAndDrag(created, sliderTrackHost);

            Action update = delegate
            {
                // A zero or negative range gives a ratio of 0 instead of dividing by it, and the
                // ratio is clamped to the range 0 to 1.
                double range = created.Maximum - created.Minimum;
                double ratio = range <= 0 ? 0 : Math.Max(0, Math.Min(1, (created.Value - created.Minimum) / range));
                // The 18 pixels taken off match the 9-pixel margins on each side of the track; for
                // example, a 245-pixel host with a range of 0 to 100 and a value of 25 gives (245
                // - 18) * 0.25 = 56.75 pixels.
                sliderTrackProgress.Width = Math.Max(0, sliderTrackHost.ActualWidth - 18) * ratio;
            };
            // Before layout ActualWidth is 0, so an early update draws no progress; SizeChanged
            // and Loaded redo the sizing once real widths are known.
            sliderTrackHost.SizeChanged += delegate { update(); };
            sliderTrackHost.Loaded += delegate { update(); };
            slider = created;
            updateTrack = update;
            return sliderTrackHost;
        }

        /// <summary>
        /// "ms" is rounded to whole numbers, "Hz" switches to kHz from 1000 upward (1500 becomes
        /// "1.5 kHz"), and "sn." treats the value as milliseconds (2500 becomes "2.5 sn."); the Hz
        /// check happens before rounding, so 999.6 prints as "1000 Hz".
        /// </summary>
        private static string FormatFineSliderValue(double value, string unit, int decimals)
        {
            if (unit == "ms")
            {
                return Math.Round(value).ToString("0", System.Globalization.CultureInfo.InvariantCulture) + " ms";
            }
            if (unit == "Hz")
            {
                if (value >= 1000.0)
                {
                    double khz = value / 1000.0;
                    return khz.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture) + " kHz";
                }
                return Math.Round(value).ToString("0", System.Globalization.CultureInfo.InvariantCulture) + " Hz";
            }
            if (unit == "sn.")
            {
                double seconds = value / 1000.0;
                return seconds.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture) + " sn.";
            }
            // Any unit not handled above uses decimals: 1 gives "0.#", 0 gives "0", and every
            // other count gives "0.##"; "#" drops trailing zeros, so 2.0 with one decimal prints
            // "2". The invariant culture keeps a dot as the decimal separator.
            string format = decimals == 1 ? "0.#" : (decimals == 0 ? "0" : "0.##");
            return value.ToString(format, System.Globalization.CultureInfo.InvariantCulture) + " " + unit;
        }

        private static ControlTemplate CreateFineSliderThumbTemplate()
        {
            var template = new ControlTemplate(typeof(Thumb));
            var factory = new FrameworkElementFactory(typeof(Border));
            factory.SetValue(Border.BackgroundProperty, new SolidColorBrush(Color.FromRgb(246, 244, 248)));
            // A corner radius far larger than half of the 14-pixel size rounds the square border
            // into a circle.
            factory.SetValue(Border.CornerRadiusProperty, new CornerRadius(50));
            factory.SetValue(FrameworkElement.WidthProperty, 14.0);
            factory.SetValue(FrameworkElement.HeightProperty, 14.0);
            factory.SetValue(FrameworkElement.HorizontalAlignmentProperty, System.Windows.HorizontalAlignment.Center);
            factory.SetValue(FrameworkElement.VerticalAlignmentProperty, System.Windows.VerticalAlignment.Center);
            template.VisualTree = factory;
            return template;
        }

        /// <summary>
        /// Walks up the visual tree from source, returning true when the source itself or any
        /// ancestor is a Thumb. VisualTreeHelper.GetParent throws for objects that are not visuals,
        /// and the catch ends the walk with false.
        /// </summary>
        private static bool IsFineSliderThumbSource(DependencyObject source)
        {
            DependencyObject item = source;
            while (item != null)
            {
                if (item is Thumb) return true;
                try { item = VisualTreeHelper.GetParent(item); }
                catch { break; }
            }
            return false;
        }
    }
