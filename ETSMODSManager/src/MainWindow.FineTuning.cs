/*
 * Builds parts of the main window's fine-tuning page and keeps its settings on disk: a custom
 * scrollbar thumb and slider template, a four-segment log-level selector with a sliding highlight
 * frame, and a nested settings dictionary read and written through section-and-key helpers.
 * Settings load from the current plugin data root, then the legacy one, and fall back to built-in
 * defaults. Saves write the same JSON to both roots through a temp-file swap with retries.
 * Controls are refreshed from the dictionary while loadingFineTuning is set, so their change
 * handlers don't schedule saves. It also merges sound bank assignments from sound_packs.json into
 * global and per-truck lists.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Web.Script.Serialization;
using System.IO;
using System.Text;

internal sealed partial class MainWindow : Window {
    /// <summary>
    /// The Border is named so both trigger setters can target it by name. The dragging trigger is
    /// added after the hover trigger, so while both are true the dragging colour wins.
    /// </summary>
    private static ControlTemplate CreateFineScrollThumbTemplate() {
        var template = new ControlTemplate(typeof(Thumb));
        var surface = new FrameworkElementFactory(typeof(Border), "FineScrollThumbSurface");
        surface.SetValue(Border.BackgroundProperty, new SolidColorBrush(Color.FromRgb(77, 73, 81)));
        surface.SetValue(Border.CornerRadiusProperty, new CornerRadius(5));
        surface.SetValue(FrameworkElement.MarginProperty, new Thickness(2, 1, 2, 1));
        template.VisualTree = surface;

        var hover = new Trigger { Property = UIElement.IsMouseOverProperty, Value = true };
        hover.Setters.Add(new Setter(Border.BackgroundProperty, new SolidColorBrush(Color.FromRgb(139, 77, 181)), "FineScrollThumbSurface"));
        template.Triggers.Add(hover);

        var dragging = new Trigger { Property = Thumb.IsDraggingProperty, Value = true };
        dragging.Setters.Add(new Setter(Border.BackgroundProperty, new SolidColorBrush(Color.FromRgb(166, 91, 211)), "FineScrollThumbSurface"));
        template.Triggers.Add(dragging);
        return template;
    }

    /// <summary>
    /// Slider finds its track through the PART_Track name. The transparent repeat buttons stay
    /// wired to DecreaseLarge and IncreaseLarge, so a click on either side of the thumb still moves
    /// the value by a large step.
    /// </summary>
    private static ControlTemplate CreateFineSliderTemplate() {
        return (ControlTemplate)System.Windows.Markup.XamlReader.Parse(
            @"<ControlTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' TargetType='{x:Type Slider}'>
<Grid Height='28' SnapsToDevicePixels='True'>
  <Track x:Name='PART_Track' IsDirectionReversed='{TemplateBinding IsDirectionReversed}' Orientation='{TemplateBinding Orientation}' Minimum='{TemplateBinding Minimum}' Maximum='{TemplateBinding Maximum}' Value='{TemplateBinding Value}'>
    <Track.DecreaseRepeatButton>
      <RepeatButton Focusable='False' IsTabStop='False' Command='{x:Static Slider.DecreaseLarge}' Background='Transparent' BorderThickness='0'>
        <RepeatButton.Template><ControlTemplate TargetType='{x:Type RepeatButton}'><Border Background='Transparent'/></ControlTemplate></RepeatButton.Template>
      </RepeatButton>
    </Track.DecreaseRepeatButton>
    <Track.Thumb>
      <Thumb Width='18' Height='22' Focusable='False'>
        <Thumb.Template><ControlTemplate TargetType='{x:Type Thumb}'><Border Width='14' Height='14' HorizontalAlignment='Center' VerticalAlignment='Center' Background='#F6F4F8' CornerRadius='50'/></ControlTemplate></Thumb.Template>
      </Thumb>
    </Track.Thumb>
    <Track.IncreaseRepeatButton>
      <RepeatButton Focusable='False' IsTabStop='False' Command='{x:Static Slider.IncreaseLarge}' Background='Transparent' BorderThickness='0'>
        <RepeatButton.Template><ControlTemplate TargetType='{x:Type RepeatButton}'><Border Background='Transparent'/></ControlTemplate></RepeatButton.Template>
      </RepeatButton>
    </Track.IncreaseRepeatButton>
  </Track>
</Grid>
</ControlTemplate>");
    }

    /// <summary>
    /// The highlight frame lives in column 0 and is moved by a render transform rather than by
    /// changing its column. Texts, scales and glows are appended to parallel lists, so index i in
    /// each list refers to the same segment and the same level.
    /// </summary>
    private void AddFineLogLevelSelector(StackPanel host) {
        var row = new Grid { Height = 58 };
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        var copy = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        copy.Children.Add(MakePageText("Eklenti günlüğü ayrıntısı", 13, true, Color.FromRgb(224, 222, 222)));
        Grid.SetColumn(copy, 0);
        row.Children.Add(copy);

        fineTuningLogSegments = new Grid { Width = 388, Height = 30, VerticalAlignment = VerticalAlignment.Center, ClipToBounds = true, Background = Brushes.Transparent };
        fineTuningLogSegments.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        fineTuningLogSegments.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        fineTuningLogSegments.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        // With the 388 width, each of the first three columns gets 388 / 4.25 ≈ 91.3 and the last
        // gets ≈ 114.1. MoveFineLogSelection uses the same 4.25 split when the columns have not
        // been measured yet.
        fineTuningLogSegments.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.25, GridUnitType.Star) });
        // The segment buttons mark their own mouse move and button-up events handled, so the
        // drag handlers also take handled events.
        fineTuningLogSegments.AddHandler(UIElement.MouseMoveEvent, new System.Windows.Input.MouseEventHandler(FineLogSegmentMouseMove), true);
        fineTuningLogSegments.AddHandler(UIElement.MouseLeftButtonUpEvent, new System.Windows.Input.MouseButtonEventHandler(FineLogSegmentMouseUp), true);
        // Leaving the strip ends a drag without saving. Only the mouse-up handler and a button
        // Click save.
        fineTuningLogSegments.MouseLeave += (s, e) => { fineTuningLogDragging = false; fineTuningLogSegments.ReleaseMouseCapture(); };

        // The frame is added before the buttons and is not hit-testable, so it never takes their
        // clicks. Its 88 width only holds until the first MoveFineLogSelection resizes it.
        var selector = new Border {
            Width = 88,
            Height = 27,
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
            Background = Brushes.Transparent,
            BorderBrush = new SolidColorBrush(Color.FromRgb(151, 77, 204)),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(4),
            IsHitTestVisible = false
        };
        fineTuningLogSelectionTransform = new TranslateTransform();
        selector.RenderTransform = fineTuningLogSelectionTransform;
        fineTuningLogSelectionFrame = selector;
        fineTuningLogSegments.Children.Add(selector);

        // This order must match the level arrays in RefreshFineLogButtons and SelectFineLogLevel,
        // because all three share segment indexes.
        string[] levels = new[] { "error", "warn", "info", "debug" };
        string[] labels = new[] { "Hatalar", "Uyarılar", "Olağan", "Hata ayıklama" };
        for (int i = 0; i < levels.Length; i++) {
            // The lambdas below need their own copy of the index, because the for loop's i is a
            // single variable shared across iterations.
            int index = i;
            string level = levels[i];
            var scale = new ScaleTransform(1.0, 1.0);
            var glow = new System.Windows.Media.Effects.DropShadowEffect {
                Color = Color.FromRgb(190, 112, 255),
                BlurRadius = 8,
                ShadowDepth = 0,
                Opacity = 0
            };
            var text = new TextBlock {
                Text = labels[i],
                FontFamily = new FontFamily("Segoe UI"),
                FontSize = 11,
                FontWeight = FontWeights.SemiBold,
                Foreground = new SolidColorBrush(Color.FromRgb(170, 167, 167)),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                RenderTransformOrigin = new Point(.5, .5),
                RenderTransform = scale,
                Effect = glow,
                IsHitTestVisible = false
            };
            fineTuningLogTexts.Add(text);
            fineTuningLogTextScales.Add(scale);
            fineTuningLogTextGlows.Add(glow);
            var button = new Button {
                Content = text,
                Background = Brushes.Transparent,
                BorderBrush = Brushes.Transparent,
                BorderThickness = new Thickness(0),
                FocusVisualStyle = null,
                Cursor = System.Windows.Input.Cursors.Hand,
                Tag = index,
                Padding = new Thickness(3, 0, 3, 0)
            };
            button.Template = CreateMaterialButtonTemplate();
            // Preview, because the button handles its own MouseLeftButtonDown.
            button.PreviewMouseLeftButtonDown += (s, e) => { fineTuningLogDragging = true; };
            button.Click += (s, e) => { fineTuningLogDragging = false; SelectFineLogLevel(index, true); };
            // While a drag is under way, entering another segment selects it at once, with no
            // animation and no save. The save comes on mouse-up.
            button.MouseEnter += (s, e) => { AnimateFineLogText(index, true); if (fineTuningLogDragging) SelectFineLogLevel(index, false, false); };
            button.MouseLeave += (s, e) => AnimateFineLogText(index, false);
            // The dictionary is keyed by level name, so entries overwrite each other, while the
            // lists above only grow.
            fineTuningLogButtons[level] = button;
            Grid.SetColumn(button, i);
            fineTuningLogSegments.Children.Add(button);
        }

        // The outer frame is 2 px larger than the strip in each direction (390×32 against 388×30),
        // which leaves room for its 1 px border.
        var selectorFrame = new Border {
            Width = 390,
            Height = 32,
            VerticalAlignment = VerticalAlignment.Center,
            Background = new SolidColorBrush(Color.FromRgb(29, 28, 30)),
            BorderBrush = new SolidColorBrush(Color.FromRgb(53, 50, 55)),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(4),
            Child = fineTuningLogSegments
        };
        Grid.SetColumn(selectorFrame, 1);
        row.Children.Add(selectorFrame);
        host.Children.Add(row);
        host.Children.Add(new Border { Height = 1, Background = new SolidColorBrush(Color.FromRgb(48, 46, 46)) });
        // At this point layout has not run and the column widths are zero, so the frame is placed
        // with the fallback widths.
        RefreshFineLogButtons();
    }

    /// <summary>
    /// The defaults are parsed from JSON, so nested sections come back as Dictionary&lt;string,
    /// object&gt; just as in a loaded file. The readers treat both the same, and numbers are
    /// converted through text rather than cast.
    /// </summary>
    private Dictionary<string, object> CreateDefaultFineTuningSettings() {
        string raw = @"{""log_level"":""info"",""mute_game_sounds"":true,""menu_music"":true,""navigation_voice"":true,""log_game_sounds"":false,""chase_camera"":{""enabled"":true,""reference_distance"":4.0,""strength"":0.45,""min_volume"":0.4},""cabin"":{""outside_closed"":0.32,""outside_open"":0.64,""lowpass"":true,""lowpass_closed_hz"":2200,""lowpass_open_hz"":9000,""feed_cabin_out"":false},""focus"":{""fade_out_ms"":1500,""fade_in_ms"":300}}";
        return new JavaScriptSerializer().DeserializeObject(raw) as Dictionary<string, object>;
    }

    /// <summary>
    /// The first candidate file that parses to a JSON object wins. Missing roots produce blank
    /// paths, which are skipped, and unreadable or malformed files are swallowed. A loaded file is
    /// not merged with the defaults, so absent keys fall through to each reader's fallback.
    /// </summary>
    private Dictionary<string, object> LoadFineTuningSettings() {
        string dataRoot = GetSoundPluginDataRoot();
        string legacyDataRoot = GetLegacySoundPluginDataRoot();
        string[] candidates = {
            string.IsNullOrWhiteSpace(dataRoot) ? "" : Path.Combine(dataRoot, "settings.json"),
            string.IsNullOrWhiteSpace(legacyDataRoot) ? "" : Path.Combine(legacyDataRoot, "settings.json")
        };
        foreach (string path in candidates) {
            try {
                if (string.IsNullOrWhiteSpace(path) || !File.Exists(path)) continue;
                var parsed = new JavaScriptSerializer().DeserializeObject(File.ReadAllText(path, Encoding.UTF8)) as Dictionary<string, object>;
                if (parsed != null) return parsed;
            } catch {}
        }
        return CreateDefaultFineTuningSettings();
    }

    /// <summary>
    /// For example, ("cabin", "lowpass") gives "cabin.lowpass", and a null section gives
    /// ".log_level". Split('.') turns that into "" and "log_level", which the readers treat as the
    /// root.
    /// </summary>
    private static string FineKey(string section, string key) { return (section ?? "") + "." + key; }

    /// <summary>
    /// A blank section means the root. The result is null when the section is missing or is not an
    /// object, or when the key is absent.
    /// </summary>
    private object FineValue(string section, string key) {
        var owner = fineTuningSettings;
        if (!String.IsNullOrWhiteSpace(section)) {
            object child;
            if (!owner.TryGetValue(section, out child) || (owner = child as Dictionary<string, object>) == null) return null;
        }
        object value;
        return owner.TryGetValue(key, out value) ? value : null;
    }

    private double ReadFineNumber(string section, string key, double fallback) {
        var value = FineValue(section, key);
        double result;
        // The value goes through invariant-culture text, so ints, decimals and numeric strings all
        // parse. For example, 0.45 becomes "0.45" and then 0.45; non-numeric text returns the
        // fallback.
        return value != null && double.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out result) ? result : fallback;
    }

    private bool ReadFineBoolean(string section, string key, bool fallback) {
        var value = FineValue(section, key);
        // Only text equal to "True", ignoring case, counts as true. A boolean true or the string
        // "true" qualify, but 1 or "yes" give false, not the fallback. The fallback is used only
        // when the value is absent.
        return value != null ? String.Equals(Convert.ToString(value, CultureInfo.InvariantCulture), "True", StringComparison.OrdinalIgnoreCase) : fallback;
    }

    /// <summary>
    /// Writes go at most one level deep. A missing section, or one holding a non-object, is
    /// replaced by a new empty dictionary, and any scalar that was there is discarded.
    /// </summary>
    private void SetFineValue(string section, string key, object value) {
        if (fineTuningSettings == null) fineTuningSettings = CreateDefaultFineTuningSettings();
        var owner = fineTuningSettings;
        if (!String.IsNullOrWhiteSpace(section)) {
            object child;
            if (!owner.TryGetValue(section, out child) || !(child is Dictionary<string, object>)) {
                child = new Dictionary<string, object>();
                fineTuningSettings[section] = child;
            }
            owner = (Dictionary<string, object>)child;
        }
        owner[key] = value;
    }

    private void RefreshFineTuningControls() {
        // Setting IsChecked and Value raises the controls' change handlers. ScheduleFineTuningSave
        // returns early while this flag is set, so refreshing does not trigger a save.
        loadingFineTuning = true;
        foreach (var item in fineTuningSwitches) {
            var parts = item.Key.Split('.');
            item.Value.IsChecked = ReadFineBoolean(parts.Length > 1 ? parts[0] : "", parts.Length > 1 ? parts[1] : parts[0], false);
        }
        foreach (var item in fineTuningSliders) {
            var parts = item.Key.Split('.');
            // Fractional settings are stored as 0–1, but their sliders run in percent: a strength
            // of 0.45 becomes 45. Hz, ms and distance values map one-to-one. Slider keys must
            // contain a section, because parts[1] is indexed directly.
            double factor = (parts[1] == "outside_closed" || parts[1] == "outside_open" || parts[1] == "strength" || parts[1] == "min_volume") ? 100.0 : 1.0;
            // The fallback is Minimum / factor, so after scaling a missing value lands exactly on
            // the slider minimum. The result is then clamped to the slider's range.
            item.Value.Value = Math.Max(item.Value.Minimum, Math.Min(item.Value.Maximum, ReadFineNumber(parts[0], parts[1], item.Value.Minimum / factor) * factor));
        }
        RefreshFineLogButtons();
        loadingFineTuning = false;
    }

    /// <summary>
    /// A blank or missing level shows as "info". An unknown value such as "trace" highlights index
    /// 2 but leaves the dictionary unchanged. The frame moves without animation.
    /// </summary>
    private void RefreshFineLogButtons() {
        string value = Convert.ToString(FineValue("", "log_level"), CultureInfo.InvariantCulture);
        if (String.IsNullOrWhiteSpace(value)) value = "info";
        string[] levels = new[] { "error", "warn", "info", "debug" };
        int selectedIndex = Array.IndexOf(levels, value);
        if (selectedIndex < 0) selectedIndex = 2;
        MoveFineLogSelection(selectedIndex, false);
        for (int i = 0; i < levels.Length; i++) {
            fineTuningLogTexts[i].Foreground = new SolidColorBrush(i == selectedIndex ? Color.FromRgb(237, 225, 246) : Color.FromRgb(170, 167, 167));
        }
    }

    /// <summary>
    /// Out-of-range indexes are ignored. The dictionary is updated before the frame moves, and the
    /// file is written only when save is true, which is the Click path. Drag selection passes
    /// false.
    /// </summary>
    private void SelectFineLogLevel(int index, bool save, bool animate = true) {
        string[] levels = new[] { "error", "warn", "info", "debug" };
        if (index < 0 || index >= levels.Length) return;
        SetFineValue("", "log_level", levels[index]);
        MoveFineLogSelection(index, animate);
        for (int i = 0; i < levels.Length; i++) {
            fineTuningLogTexts[i].Foreground = new SolidColorBrush(i == index ? Color.FromRgb(237, 225, 246) : Color.FromRgb(170, 167, 167));
        }
        if (save) SaveFineTuningSettings();
    }

    /// <summary>
    /// The frame's x is the sum of the preceding column widths plus a 2 px inset, and its width is
    /// the column width minus 4. Before layout, index 3 gives x = 3 × 91.3 + 2 ≈ 275.9 and width ≈
    /// 114.1 − 4 = 110.1.
    /// </summary>
    private void MoveFineLogSelection(int index, bool animate) {
        if (fineTuningLogSegments == null || fineTuningLogSelectionFrame == null || fineTuningLogSelectionTransform == null) return;
        // Read before the animation is cleared, X still reports the animated on-screen position,
        // so a retarget mid-slide starts from where the frame is.
        double startX = fineTuningLogSelectionTransform.X;
        double[] widths = new double[4];
        double total = 0;
        for (int i = 0; i < widths.Length; i++) {
            widths[i] = fineTuningLogSegments.ColumnDefinitions[i].ActualWidth;
            total += widths[i];
        }
        // A total below 4 means the columns are not measured yet. The measured strip width, or the
        // 388 design width, is then split 1:1:1:1.25.
        if (total < 4) {
            double actual = fineTuningLogSegments.ActualWidth > 2 ? fineTuningLogSegments.ActualWidth : 388;
            double fallback = actual / 4.25;
            widths = new[] { fallback, fallback, fallback, fallback * 1.25 };
        }

        double x = 0;
        for (int i = 0; i < index; i++) x += widths[i];
        double startWidth = fineTuningLogSelectionFrame.ActualWidth > 1
            ? fineTuningLogSelectionFrame.ActualWidth
            : fineTuningLogSelectionFrame.Width;
        double targetWidth = Math.Max(1, widths[index] - 4);
        fineTuningLogSelectionFrame.Width = targetWidth;
        x += 2;
        // The old animation is removed first. Each new animation uses FillBehavior.Stop, and the
        // base X and Width already hold the targets, so the frame stays at the target after the
        // 220 ms slide ends.
        fineTuningLogSelectionTransform.BeginAnimation(TranslateTransform.XProperty, null);
        if (animate && !reduceMotion) {
            fineTuningLogSelectionTransform.X = x;
            var animation = new System.Windows.Media.Animation.DoubleAnimation(startX, x, TimeSpan.FromMilliseconds(220)) {
                EasingFunction = new System.Windows.Media.Animation.CubicEase { EasingMode = System.Windows.Media.Animation.EasingMode.EaseOut },
                FillBehavior = System.Windows.Media.Animation.FillBehavior.Stop
            };
            fineTuningLogSelectionTransform.BeginAnimation(TranslateTransform.XProperty, animation);
            fineTuningLogSelectionFrame.BeginAnimation(Border.WidthProperty, new System.Windows.Media.Animation.DoubleAnimation(startWidth, targetWidth, TimeSpan.FromMilliseconds(220)) {
                EasingFunction = new System.Windows.Media.Animation.CubicEase { EasingMode = System.Windows.Media.Animation.EasingMode.EaseOut },
                FillBehavior = System.Windows.Media.Animation.FillBehavior.Stop
            });
        } else {
            // Without animation, the width animation is also removed, so the new Width shows
            // immediately.
            fineTuningLogSelectionTransform.X = x;
            fineTuningLogSelectionFrame.Width = targetWidth;
            fineTuningLogSelectionFrame.BeginAnimation(Border.WidthProperty, null);
        }
    }

    /// <summary>
    /// The pointer's x is mapped to a column by accumulating ActualWidths; left of the strip gives
    /// column 0 and past the end gives the last column. With widths 91.3, 91.3, 91.3 and 114.1, x =
    /// 200 passes 91.3 and 182.6 and stops at 273.9, giving index 2. A stale drag flag does nothing
    /// unless the left button is down.
    /// </summary>
    private void FineLogSegmentMouseMove(object sender, System.Windows.Input.MouseEventArgs e) {
        if (!fineTuningLogDragging || e.LeftButton != System.Windows.Input.MouseButtonState.Pressed || fineTuningLogSegments == null) return;
        double x = e.GetPosition(fineTuningLogSegments).X;
        double cursor = 0;
        int index = 0;
        for (int i = 0; i < fineTuningLogSegments.ColumnDefinitions.Count; i++) {
            cursor += fineTuningLogSegments.ColumnDefinitions[i].ActualWidth;
            if (x < cursor || i == fineTuningLogSegments.ColumnDefinitions.Count - 1) {
                index = i;
                break;
            }
        }
        SelectFineLogLevel(index, false, false);
    }

    /// <summary>
    /// This handler is registered for handled events, so it runs even though the buttons handle
    /// mouse-up. A plain click clears the flag in its Click handler as the button processes the
    /// same mouse-up, so that path saves once, not twice.
    /// </summary>
    private void FineLogSegmentMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e) {
        bool wasDragging = fineTuningLogDragging;
        fineTuningLogDragging = false;
        if (fineTuningLogSegments != null) fineTuningLogSegments.ReleaseMouseCapture();
        if (wasDragging) SaveFineTuningSettings();
    }

    /// <summary>
    /// Animations have no From value, so a quick hover in and out reverses from the current scale
    /// and glow. With reduceMotion set, the values are assigned directly.
    /// </summary>
    private void AnimateFineLogText(int index, bool hovered) {
        if (index < 0 || index >= fineTuningLogTexts.Count) return;
        double scale = hovered ? 1.035 : 1.0;
        double glow = hovered ? 0.72 : 0.0;
        if (reduceMotion) {
            fineTuningLogTextScales[index].ScaleX = fineTuningLogTextScales[index].ScaleY = scale;
            fineTuningLogTextGlows[index].Opacity = glow;
            return;
        }
        TimeSpan duration = TimeSpan.FromMilliseconds(130);
        fineTuningLogTextScales[index].BeginAnimation(ScaleTransform.ScaleXProperty, new System.Windows.Media.Animation.DoubleAnimation(scale, duration));
        fineTuningLogTextScales[index].BeginAnimation(ScaleTransform.ScaleYProperty, new System.Windows.Media.Animation.DoubleAnimation(scale, duration));
        fineTuningLogTextGlows[index].BeginAnimation(System.Windows.Media.Effects.DropShadowEffect.OpacityProperty, new System.Windows.Media.Animation.DoubleAnimation(glow, duration));
    }

    private void ScheduleFineTuningSave() {
        // Restarting the timer debounces saves: every change pushes the write back by one full
        // interval. Nothing happens during a refresh or before the timer exists.
        if (loadingFineTuning || fineTuningSaveTimer == null) return;
        fineTuningSaveTimer.Stop();
        fineTuningSaveTimer.Start();
    }

    /// <summary>
    /// The whole dictionary is serialized with the length limit lifted. It is written to the
    /// current root, then to the legacy root when that path differs, ignoring case, and only then
    /// is the plugin notified. If the legacy write fails, the primary file is already written, and
    /// the error appears as a toast.
    /// </summary>
    private void SaveFineTuningSettings() {
        string dataRoot = GetSoundPluginDataRoot();
        if (String.IsNullOrWhiteSpace(dataRoot)) {
            ShowInstallationToast("Oyun klasörü bulunamadı", "Kurulumlar bölümünden ETS2 veya ATS klasörünü ekleyin.");
            return;
        }
        try {
            string json = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue }.Serialize(fineTuningSettings);
            string primaryPath = Path.Combine(dataRoot, "settings.json");
            WriteFineTuningSettingsFile(primaryPath, json);
            string legacyDataRoot = GetLegacySoundPluginDataRoot();
            if (!String.IsNullOrWhiteSpace(legacyDataRoot) && !String.Equals(dataRoot, legacyDataRoot, StringComparison.OrdinalIgnoreCase)) {
                WriteFineTuningSettingsFile(Path.Combine(legacyDataRoot, "settings.json"), json);
            }
            NotifyPluginSoundConfigChanged();
        } catch (Exception ex) {
            ShowInstallationToast("Ayarlar kaydedilemedi", ex.Message);
        }
    }

    /// <summary>
    /// Each attempt writes UTF-8 without BOM to a temp file beside the target, then swaps it in. A
    /// failed attempt deletes the temp file and sleeps 80, 160, 240, 320 or 400 ms, about 1.2 s
    /// over five attempts, and the last error is rethrown.
    /// </summary>
    private static void WriteFineTuningSettingsFile(string path, string json) {
        string directory = Path.GetDirectoryName(path);
        Directory.CreateDirectory(directory);
        string tempPath = path + ".mivoria.tmp";
        byte[] bytes = new UTF8Encoding(false).GetBytes(json);
        Exception lastError = null;
        for (int attempt = 0; attempt < 5; attempt++) {
            try {
                using (var stream = new FileStream(tempPath, FileMode.Create, FileAccess.Write, FileShare.Read | FileShare.Write | FileShare.Delete)) {
                    stream.Write(bytes, 0, bytes.Length);
                    // Flush(true) pushes the bytes to disk before the temp file replaces the
                    // target.
                    stream.Flush(true);
                }
                if (File.Exists(path)) {
                    try {
                        // Replace is called without a backup file. If the target is locked or
                        // access is denied, the fallback overwrites the target in place and then
                        // removes the temp file.
                        File.Replace(tempPath, path, null, true);
                    } catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException) {
                        using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Read | FileShare.Write | FileShare.Delete)) {
                            stream.Write(bytes, 0, bytes.Length);
                            stream.Flush(true);
                        }
                        if (File.Exists(tempPath)) File.Delete(tempPath);
                    }
                } else {
                    // With no existing target, a plain move is enough.
                    File.Move(tempPath, path);
                }
                return;
            } catch (Exception ex) {
                lastError = ex;
                try { if (File.Exists(tempPath)) File.Delete(tempPath); } catch {}
                System.Threading.Thread.Sleep(80 * (attempt + 1));
            }
        }
        throw lastError ?? new IOException("Ayar dosyası yazılamadı.");
    }

    /// <summary>
    /// Every content page starts collapsed with the same margins.
    /// </summary>
    private Grid CreateContentPageGrid() {
        return new Grid {
            Margin = new Thickness(46, 26, 42, 24),
            Visibility = Visibility.Collapsed
        };
    }

    /// <summary>
    /// The loaded flag is set only once a data root is known, so calls made before a game folder is
    /// configured retry later. The current file loads first, then the legacy file merges into the
    /// same lists, where duplicate names are skipped.
    /// </summary>
    private void EnsureSoundConfig() {
        if (soundPackConfigLoaded) return;
        string dataRoot = GetSoundPluginDataRoot();
        if (string.IsNullOrWhiteSpace(dataRoot)) return;
        soundPackConfigLoaded = true;
        activeSoundConfigPath = Path.Combine(dataRoot, "sound_packs.json");
        LoadSoundPacksFromFile(activeSoundConfigPath);
        string legacyDataRoot = GetLegacySoundPluginDataRoot();
        if (!string.IsNullOrWhiteSpace(legacyDataRoot) && !string.Equals(legacyDataRoot, dataRoot, StringComparison.OrdinalIgnoreCase)) {
            LoadSoundPacksFromFile(Path.Combine(legacyDataRoot, "sound_packs.json"));
        }
    }

    /// <summary>
    /// Any exception stops this file's load quietly, and entries merged before the failure are
    /// kept. "global" feeds the global lists; each object under "trucks" feeds that truck's
    /// profile.
    /// </summary>
    private void LoadSoundPacksFromFile(string path) {
        try {
            if (!File.Exists(path)) return;
            var serializer = new JavaScriptSerializer();
            object parsed = serializer.DeserializeObject(File.ReadAllText(path, Encoding.UTF8));
            var root = parsed as Dictionary<string, object>;
            if (root == null) return;

            object global;
            if (root.TryGetValue("global", out global)) ReadBankAssignments(global, null);
            object trucks;
            if (root.TryGetValue("trucks", out trucks)) {
                var list = trucks as IEnumerable<object>;
                if (list != null) {
                    foreach (object item in list) {
                        var truck = item as Dictionary<string, object>;
                        if (truck == null) continue;
                        object id;
                        // "vehicle" takes precedence over "id". If neither is present, id stays
                        // null, converts to an empty string, and the entry is skipped.
                        if (!truck.TryGetValue("vehicle", out id)) truck.TryGetValue("id", out id);
                        string truckId = Convert.ToString(id, CultureInfo.InvariantCulture);
                        if (String.IsNullOrWhiteSpace(truckId)) continue;
                        object name;
                        string truckName = truck.TryGetValue("name", out name) ? Convert.ToString(name, CultureInfo.InvariantCulture) : "";
                        // A missing or blank name is replaced by a name derived from the truck id.
                        var profile = GetOrCreateTruck(truckId, String.IsNullOrWhiteSpace(truckName) ? MakeTruckFriendlyName(truckId) : truckName);
                        object banks;
                        if (truck.TryGetValue("banks", out banks)) ReadBankAssignments(banks, profile);
                    }
                }
            }
        } catch {
        }
    }

    /// <summary>
    /// An item may be a bare string, which is the file name and counts as enabled, or an object
    /// with "file" and an optional "enabled". Objects without "file" are skipped. Disabled marks
    /// only accumulate: a later enabled entry does not remove a name already in the disabled list.
    /// </summary>
    private void ReadBankAssignments(object value, TruckSoundProfile profile) {
        var list = value as IEnumerable<object>;
        if (list == null) return;
        foreach (object item in list) {
            var bank = item as Dictionary<string, object>;
            object fileValue = item;
            // For a bare string, bank is null, so TryGetValue is never called and fileValue keeps
            // the item itself.
            if (bank == null || bank.TryGetValue("file", out fileValue)) {
                string file = Convert.ToString(fileValue, CultureInfo.InvariantCulture);
                if (String.IsNullOrWhiteSpace(file)) continue;
                if (!GetBankList(profile).Contains(file)) GetBankList(profile).Add(file);
                object enabledValue;
                bool enabled = bank == null || !bank.TryGetValue("enabled", out enabledValue) ||
                    !String.Equals(Convert.ToString(enabledValue, CultureInfo.InvariantCulture), "False", StringComparison.OrdinalIgnoreCase);
                var disabled = profile == null ? disabledGlobalSoundBanks : profile.DisabledBanks;
                if (!enabled && !disabled.Contains(file)) disabled.Add(file);
            }
        }
    }

    /// <summary>
    /// A null profile selects the global bank list, matching how ReadBankAssignments picks the
    /// global disabled list.
    /// </summary>
    private List<string> GetBankList(TruckSoundProfile profile) {
        return profile == null ? globalSoundBanks : profile.Banks;
    }
}
