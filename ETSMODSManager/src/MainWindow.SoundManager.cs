/*
 * Finds the sound plugin's data folder under the selected game install and copies its bank files
 * one way into a second plugin folder. It scans the banks folder for .bank files and their .guids
 * sidecar lists to rebuild soundBankEntries with event paths and category labels, then renders the
 * bank rows, counters and per-bank menus. RefreshSoundManagerPages drives this in a fixed order:
 * ensure config, sync banks, rescan, sort by name, render, update counts. Separately, a
 * most-recent-first list of truck ids (knownTruckIds) is loaded from and saved to a JSON file
 * under local application data. The dark search field, scroll bar styling and eased wheel
 * scrolling are UI helpers that the pages build with.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Windows.Markup;

internal sealed partial class MainWindow : Window
{
    /// <summary>
    /// Chooses the install whose bin\win_x64 folder equals currentGameBinDirectory
    /// (case-insensitive), falling back to the first install's folder. Returns "" when there are no
    /// installs or the chosen bin folder does not exist; the plugin subfolder itself is not
    /// checked. Example: installs A and B with the current directory set to B's bin gives B's
    /// plugin path.
    /// </summary>
    private string GetSoundPluginDataRoot()
    {
        string binDirectory = "";
        foreach (GameInstallEntry install in installationEntries)
        {
            string candidate = Path.Combine(install.RootPath, "bin", "win_x64");
            if (!string.IsNullOrWhiteSpace(currentGameBinDirectory) &&
                string.Equals(currentGameBinDirectory, candidate, StringComparison.OrdinalIgnoreCase))
            {
                binDirectory = candidate;
                break;
            }
            // Only the first candidate is kept as a fallback, so later non-matching installs never
            // replace it.
            if (string.IsNullOrWhiteSpace(binDirectory)) binDirectory = candidate;
        }
        if (string.IsNullOrWhiteSpace(binDirectory) || !Directory.Exists(binDirectory)) return "";
        string pluginRoot = Path.Combine(binDirectory, "plugins");
        return Path.Combine(pluginRoot, "mivoria-plugin-v1");
    }

    /// <summary>
    /// Resolves the second plugin folder by matching install Id to currentGameId rather than by bin
    /// directory. It falls back to the first install and does not check that any folder exists.
    /// </summary>
    private string GetLegacySoundPluginDataRoot()
    {
        GameInstallEntry install = installationEntries.Find(delegate(GameInstallEntry entry)
        {
            return string.Equals(entry.Id, currentGameId, StringComparison.OrdinalIgnoreCase);
        });
        if (install == null && installationEntries.Count > 0) install = installationEntries[0];
        if (install == null || string.IsNullOrWhiteSpace(install.RootPath)) return "";
        return Path.Combine(install.RootPath, "bin", "win_x64", "plugins", "ts-fmod-plugin-v2");
    }

    /// <summary>
    /// Mirrors top-level files from the source banks folder into the target banks folder, creating
    /// the target folder as needed. The copy is one-way and additive: it overwrites changed files
    /// but never deletes anything from the target. It does nothing when either root is empty or the
    /// source banks folder is missing.
    /// </summary>
    private void SyncSoundBanksToLegacyPlugin()
    {
        string sourceRoot = GetSoundPluginDataRoot();
        string targetRoot = GetLegacySoundPluginDataRoot();
        if (string.IsNullOrWhiteSpace(sourceRoot) || string.IsNullOrWhiteSpace(targetRoot)) return;
        string sourceBanks = Path.Combine(sourceRoot, "banks");
        if (!Directory.Exists(sourceBanks)) return;
        try
        {
            // Comparing full paths with trailing backslashes trimmed stops a file from being
            // copied onto itself when both roots resolve to the same folder.
            string fullSource = Path.GetFullPath(sourceRoot).TrimEnd('\\');
            if (string.Equals(fullSource, Path.GetFullPath(targetRoot).TrimEnd('\\'), StringComparison.OrdinalIgnoreCase)) return;
            string targetBanks = Path.Combine(targetRoot, "banks");
            Directory.CreateDirectory(targetBanks);
            foreach (string source in Directory.GetFiles(sourceBanks, "*", SearchOption.TopDirectoryOnly))
            {
                string target = Path.Combine(targetBanks, Path.GetFileName(source));
                FileInfo sourceInfo = new FileInfo(source);
                // A file is copied only if it is missing in the target, or its size or UTC write
                // time differs, so unchanged banks cost no I/O on each refresh.
                if (!File.Exists(target) || new FileInfo(target).Length != sourceInfo.Length ||
                    File.GetLastWriteTimeUtc(target) != sourceInfo.LastWriteTimeUtc)
                {
                    File.Copy(source, target, true);
                    // Stamping the source's write time onto the copy makes the next sync's
                    // size-and-time comparison see the pair as equal and skip it.
                    File.SetLastWriteTimeUtc(target, sourceInfo.LastWriteTimeUtc);
                }
            }
        }
        catch (Exception ex)
        {
            // Any I/O failure stops the loop and shows a toast with the exception message; files
            // copied before the failure stay in place.
            ShowInstallationToast("Eklenti bankaları eşitlenemedi", ex.Message);
        }
    }

    /// <summary>
    /// Sets truckHistoryPath even when the file does not exist yet, so RememberTruckId can save
    /// without resolving the path again. Ids from the JSON array are appended after any ids already
    /// in knownTruckIds, skipping blanks and case-insensitive duplicates. Any read or parse error
    /// is swallowed and leaves whatever was merged so far.
    /// </summary>
    private void LoadTruckHistory()
    {
        try
        {
            string data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MIVORIA Manager");
            Directory.CreateDirectory(data);
            truckHistoryPath = Path.Combine(data, "truck-history.json");
            if (!File.Exists(truckHistoryPath)) return;
            object parsed = new JavaScriptSerializer().DeserializeObject(File.ReadAllText(truckHistoryPath, Encoding.UTF8));
            // JavaScriptSerializer turns a JSON array into an enumerable; a result that is not
            // enumerable ends loading with nothing added.
            var ids = parsed as System.Collections.IEnumerable;
            if (ids == null) return;
            foreach (object raw in ids)
            {
                string id = Convert.ToString(raw, CultureInfo.InvariantCulture);
                if (!string.IsNullOrWhiteSpace(id) && !knownTruckIds.Exists(delegate(string existing)
                    { return string.Equals(existing, id, StringComparison.OrdinalIgnoreCase); }))
                    knownTruckIds.Add(id);
            }
        }
        catch { }
    }

    /// <summary>
    /// Keeps knownTruckIds most recent first, with no case-insensitive duplicates and at most 20
    /// entries, then rewrites the whole file. Example: [A, B, C] after remembering C becomes [C, A,
    /// B]. Remembering the id that is already first returns before any write.
    /// </summary>
    private void RememberTruckId(string id)
    {
        if (string.IsNullOrWhiteSpace(id)) return;
        if (knownTruckIds.Count > 0 && string.Equals(knownTruckIds[0], id, StringComparison.OrdinalIgnoreCase)) return;
        knownTruckIds.RemoveAll(delegate(string existing) { return string.Equals(existing, id, StringComparison.OrdinalIgnoreCase); });
        knownTruckIds.Insert(0, id);
        if (knownTruckIds.Count > 20) knownTruckIds.RemoveRange(20, knownTruckIds.Count - 20);
        try
        {
            // Covers a call made before LoadTruckHistory has set the path.
            if (string.IsNullOrWhiteSpace(truckHistoryPath))
            {
                string data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MIVORIA Manager");
                Directory.CreateDirectory(data);
                truckHistoryPath = Path.Combine(data, "truck-history.json");
            }
            // Written as UTF-8 without a BOM; save errors are swallowed, so the in-memory list can
            // be ahead of the file.
            File.WriteAllText(truckHistoryPath, new JavaScriptSerializer().Serialize(knownTruckIds), new UTF8Encoding(false));
        }
        catch { }
    }

    /// <summary>
    /// The sync must run before the rescan so both plugin folders hold the same banks. The scan
    /// reads only the primary plugin folder, never the second one.
    /// </summary>
    private void RefreshSoundManagerPages()
    {
        EnsureSoundConfig();
        SyncSoundBanksToLegacyPlugin();
        soundBankEntries.Clear();
        string pluginRoot = GetSoundPluginDataRoot();
        string banks = string.IsNullOrWhiteSpace(pluginRoot) ? "" : Path.Combine(pluginRoot, "banks");
        if (!string.IsNullOrWhiteSpace(banks) && Directory.Exists(banks))
        {
            foreach (string file in Directory.GetFiles(banks, "*.bank", SearchOption.TopDirectoryOnly))
            {
                SoundBankInfo bank = new SoundBankInfo();
                // File holds a forward-slash path relative to the plugin root. It is the key
                // compared against globalSoundBanks and profile bank lists, and GetBankFilePath
                // turns it back into a disk path.
                bank.File = "banks/" + Path.GetFileName(file);
                bank.Name = Path.GetFileName(file);
                bank.Size = new FileInfo(file).Length;
                // The sidecar sits next to the bank with ".guids" appended, e.g.
                // engine.bank.guids. Without it the bank keeps zero events and is classified by
                // file name only.
                string guids = file + ".guids";
                if (File.Exists(guids))
                {
                    string listText = File.ReadAllText(guids);
                    bank.EventPaths.AddRange(ExtractSoundEventPaths(listText));
                    bank.EventCount = bank.EventPaths.Count;
                    bank.Categories = DetectSoundBankCategories(bank.Name, listText);
                }
                else
                {
                    bank.Categories = DetectSoundBankCategories(bank.Name, "");
                }
                soundBankEntries.Add(bank);
            }
        }
        // Sorted by name with an ordinal, case-insensitive compare, so the row order does not
        // depend on directory enumeration order.
        soundBankEntries.Sort(delegate(SoundBankInfo a, SoundBankInfo b)
        {
            return string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase);
        });
        RenderSoundBankRows("");
        RenderTruckProfiles();
        RenderTruckBanks();
        // The counter text and list panels may not be built yet, so each is checked for null
        // before use.
        if (exhaustCountText != null)
        {
            long sizeSum = 0;
            foreach (SoundBankInfo bank in soundBankEntries) sizeSum += bank.Size;
            exhaustCountText.Text = soundBankEntries.Count.ToString(CultureInfo.InvariantCulture) + " banka · " + FormatBytes(sizeSum);
        }
        foreach (NavigationItemVisual item in navigationItems)
        {
            if (item.CountText != null)
            {
                // Navigation items are matched by their exact Turkish label. The engine-sounds
                // counter counts banks whose joined Categories string contains the engine label as
                // a substring.
                if (item.TurkishLabel == "Egzoz sesleri")
                    item.CountText.Text = soundBankEntries.FindAll(
                        delegate(SoundBankInfo bank) { return (bank.Categories ?? "").IndexOf("Motor", StringComparison.OrdinalIgnoreCase) >= 0; }).Count.ToString(CultureInfo.InvariantCulture);
                else if (item.TurkishLabel == "Kamyonlar")
                    item.CountText.Text = truckSoundProfiles.Count.ToString(CultureInfo.InvariantCulture);
            }
        }
        RefreshOverviewText();
    }

    /// <summary>
    /// Event-path classification wins: labels are collected in first-seen order with duplicates
    /// removed. File-name keywords are used only when no event matched, and can add several labels.
    /// With nothing detected the default custom label is returned. Example: events
    /// "event:/engine/idle" and "event:/horn" give the engine label and the warnings label joined
    /// by " · ".
    /// </summary>
    private static string DetectSoundBankCategories(string file, string guids)
    {
        List<string> detected = new List<string>();
        foreach (string path in ExtractSoundEventPaths(guids))
        {
            string category = ClassifySoundEvent(path);
            if (!string.IsNullOrWhiteSpace(category) && !detected.Contains(category)) detected.Add(category);
        }
        if (detected.Count == 0)
        {
            string name = (file ?? "").ToLowerInvariant();
            if (name.Contains("engine") || name.Contains("motor") || name.Contains("exhaust") || name.Contains("turbo")) detected.Add("Motor");
            if (name.Contains("brake") || name.Contains("gear") || name.Contains("shift")) detected.Add("Frenler ve vitesler");
            if (name.Contains("cabin") || name.Contains("interior")) detected.Add("Kabin kumandaları");
            if (name.Contains("warning") || name.Contains("ambient") || name.Contains("noise")) detected.Add("Uyarılar ve ortam sesleri");
            if (name.Contains("navigation") || name.Contains("gps")) detected.Add("Navigasyon sesi");
        }
        return detected.Count == 0 ? "Özel sesler" : string.Join(" · ", detected.ToArray());
    }

    /// <summary>
    /// Keeps only lines of the form: optional spaces, a braced 36-character hex-and-hyphen GUID,
    /// whitespace, then "event:/" and a run of non-space characters. The captured path is
    /// lowercased, which ClassifySoundEvent depends on because its keyword checks are
    /// case-sensitive. Other lines are skipped silently.
    /// </summary>
    private static List<string> ExtractSoundEventPaths(string guids)
    {
        List<string> paths = new List<string>();
        foreach (string line in (guids ?? "").Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
        {
            Match match = Regex.Match(line, @"^\s*\{[0-9a-fA-F-]{36}\}\s+(event:/\S+)", RegexOptions.IgnoreCase);
            if (match.Success) paths.Add(match.Groups[1].Value.ToLowerInvariant());
        }
        return paths;
    }

    /// <summary>
    /// Rules are tested in order and the first match wins, using plain substring checks on a
    /// lowercase path. Example: "event:/cabin/gear_lever" hits "gear" and is filed under brakes and
    /// gears, not cabin. "air_brake" is kept out of the brake rule so it falls through to warnings
    /// and ambient sounds. Returns "" when no keyword matches.
    /// </summary>
    private static string ClassifySoundEvent(string path)
    {
        if (path.Contains("navigation") || path.Contains("nav_voice") || path.Contains("gps") || path.Contains("advisor")) return "Navigasyon sesi";
        if ((path.Contains("brake") && !path.Contains("air_brake")) || path.Contains("retarder") || path.Contains("gear") || path.Contains("shift") || path.Contains("transmission")) return "Frenler ve vitesler";
        if (path.Contains("cabin") || path.Contains("interior") || path.Contains("switch") || path.Contains("button") || path.Contains("window") || path.Contains("wiper")) return "Kabin kumandaları";
        if (path.Contains("warning") || path.Contains("indicator") || path.Contains("ambient") || path.Contains("environment") || path.Contains("horn") || path.Contains("air_brake") || path.Contains("reverse")) return "Uyarılar ve ortam sesleri";
        if (path.Contains("engine") || path.Contains("motor") || path.Contains("exhaust") || path.Contains("turbo") || path.Contains("rpm") || path.Contains("idle")) return "Motor";
        return "";
    }

    /// <summary>
    /// Uses binary units: 1 MB means 1,048,576 bytes, with at most one decimal. Example: 1,572,864
    /// gives "1.5 MB", 512 gives "0.5 KB", and 0 gives "0 KB".
    /// </summary>
    private static string FormatBytes(long bytes)
    {
        if (bytes >= 1024L * 1024L) return (bytes / 1048576.0).ToString("0.#", CultureInfo.InvariantCulture) + " MB";
        return (bytes / 1024.0).ToString("0.#", CultureInfo.InvariantCulture) + " KB";
    }

    /// <summary>
    /// Builds an icon column plus a star column where the placeholder TextBlock lies over the
    /// TextBox in the same cell. The hint is not hit-testable, so clicks reach the box. The TextBox
    /// is returned through input so the caller can attach its own TextChanged filtering.
    /// </summary>
    private Border CreateSearchField(string placeholder, double width, out TextBox input)
    {
        Grid shell = new Grid();
        shell.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        shell.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        TextBlock icon = new TextBlock
        {
            Text = "\uE721",
            FontFamily = new FontFamily("Segoe MDL2 Assets"),
            FontSize = 13,
            Foreground = new SolidColorBrush(Color.FromRgb(125, 121, 130)),
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 8, 0)
        };
        Grid.SetColumn(icon, 0);
        shell.Children.Add(icon);

        Grid inputGrid = new Grid();
        TextBox searchBox = new TextBox
        {
            Height = 30,
            Background = Brushes.Transparent,
            Foreground = new SolidColorBrush(Color.FromRgb(218, 216, 219)),
            BorderThickness = new Thickness(0),
            Padding = new Thickness(0, 6, 0, 4),
            FontSize = 12,
            VerticalContentAlignment = VerticalAlignment.Center,
            CaretBrush = new SolidColorBrush(Color.FromRgb(190, 132, 242))
        };
        input = searchBox;
        TextBlock hint = new TextBlock
        {
            Text = placeholder,
            FontFamily = new FontFamily("Segoe UI"),
            FontSize = 12,
            Foreground = new SolidColorBrush(Color.FromRgb(113, 109, 117)),
            VerticalAlignment = VerticalAlignment.Center,
            IsHitTestVisible = false
        };
        // Handles text set from code while the box is unfocused: the hint shows again only if the
        // text became empty and the box has no keyboard focus.
        searchBox.TextChanged += delegate { hint.Visibility = String.IsNullOrEmpty(searchBox.Text) && !searchBox.IsKeyboardFocused ? Visibility.Visible : Visibility.Collapsed; };
        searchBox.GotKeyboardFocus += delegate { hint.Visibility = Visibility.Collapsed; };
        searchBox.LostKeyboardFocus += delegate { hint.Visibility = String.IsNullOrEmpty(searchBox.Text) ? Visibility.Visible : Visibility.Collapsed; };
        inputGrid.Children.Add(searchBox);
        inputGrid.Children.Add(hint);
        Grid.SetColumn(inputGrid, 1);
        shell.Children.Add(inputGrid);

        // A width of zero or less means no fixed width: NaN plus Stretch lets the field fill its
        // container.
        return new Border
        {
            Width = width > 0 ? width : Double.NaN,
            Height = 36,
            HorizontalAlignment = width > 0 ? HorizontalAlignment.Left : HorizontalAlignment.Stretch,
            Background = new SolidColorBrush(Color.FromRgb(25, 24, 25)),
            BorderBrush = new SolidColorBrush(Color.FromRgb(53, 50, 53)),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(10, 0, 10, 0),
            Child = shell
        };
    }

    /// <summary>
    /// The styles are implicit, keyed by type in this ScrollViewer's own resources, so they affect
    /// only scroll bars inside it. ResourceDictionary.Add throws on a duplicate key, so this must
    /// run once per ScrollViewer.
    /// </summary>
    private void ApplyDarkScrollStyle(ScrollViewer scroll)
    {
        Style barStyle = new Style(typeof(ScrollBar));
        barStyle.Setters.Add(new Setter(FrameworkElement.WidthProperty, 8.0));
        barStyle.Setters.Add(new Setter(FrameworkElement.MinWidthProperty, 8.0));
        barStyle.Setters.Add(new Setter(Control.BackgroundProperty, new SolidColorBrush(Color.FromRgb(25, 24, 27))));
        barStyle.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0)));
        barStyle.Setters.Add(new Setter(Control.TemplateProperty, CreateDarkScrollBarTemplate()));
        scroll.Resources.Add(typeof(ScrollBar), barStyle);

        Style thumbStyle = new Style(typeof(Thumb));
        thumbStyle.Setters.Add(new Setter(Control.TemplateProperty, CreateFineScrollThumbTemplate()));
        thumbStyle.Setters.Add(new Setter(FrameworkElement.MinHeightProperty, 28.0));
        scroll.Resources.Add(typeof(Thumb), thumbStyle);

        // Hiding the repeat buttons and forcing their height to zero leaves the track as the whole
        // bar, with no arrow buttons.
        Style repeatButtonStyle = new Style(typeof(RepeatButton));
        repeatButtonStyle.Setters.Add(new Setter(UIElement.VisibilityProperty, Visibility.Collapsed));
        repeatButtonStyle.Setters.Add(new Setter(FrameworkElement.HeightProperty, 0.0));
        repeatButtonStyle.Setters.Add(new Setter(FrameworkElement.MinHeightProperty, 0.0));
        repeatButtonStyle.Setters.Add(new Setter(UIElement.FocusableProperty, false));
        scroll.Resources.Add(typeof(RepeatButton), repeatButtonStyle);
    }

    /// <summary>
    /// The template is parsed from XAML on every call. The track must be named PART_Track because
    /// ScrollBar looks up that part by name. IsDirectionReversed puts the minimum at the top of a
    /// vertical bar. The inline thumb triggers recolor it on hover and while dragging.
    /// </summary>
    private static ControlTemplate CreateDarkScrollBarTemplate()
    {
        return (ControlTemplate)XamlReader.Parse(
            "<ControlTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' TargetType='{x:Type ScrollBar}'>\r\n" +
            "<Border Background='#19181B' SnapsToDevicePixels='True'>\r\n" +
            "  <Track x:Name='PART_Track' Orientation='{TemplateBinding Orientation}' Minimum='{TemplateBinding Minimum}' Maximum='{TemplateBinding Maximum}' Value='{TemplateBinding Value}' IsDirectionReversed='True'>\r\n" +
            "    <Track.Thumb>\r\n" +
            "      <Thumb MinHeight='28' Focusable='False'>\r\n" +
            "        <Thumb.Template>\r\n" +
            "          <ControlTemplate TargetType='{x:Type Thumb}'><Border x:Name='ScrollThumb' Background='#4D4951' CornerRadius='4' Margin='1,1'/><ControlTemplate.Triggers><Trigger Property='IsMouseOver' Value='True'><Setter TargetName='ScrollThumb' Property='Background' Value='#8B4DB5'/></Trigger><Trigger Property='IsDragging' Value='True'><Setter TargetName='ScrollThumb' Property='Background' Value='#A65BD3'/></Trigger></ControlTemplate.Triggers></ControlTemplate>\r\n" +
            "        </Thumb.Template>\r\n" +
            "      </Thumb>\r\n" +
            "    </Track.Thumb>\r\n" +
            "  </Track>\r\n" +
            "</Border>\r\n" +
            "</ControlTemplate>");
    }

    /// <summary>
    /// All animation state lives in closure variables, so each ScrollViewer that gets this has its
    /// own independent target and timer.
    /// </summary>
    private void EnableSmoothWheelScroll(ScrollViewer scroll)
    {
        double target = 0;
        bool moving = false;
        double animationFrom = 0;
        DateTime animationStarted = DateTime.UtcNow;
        // The handler is declared null first so the lambda can refer to itself and unsubscribe
        // from CompositionTarget.Rendering when it finishes.
        EventHandler frame = null;
        frame = delegate
        {
            // The target is clamped again on every frame because ScrollableHeight can shrink while
            // the animation runs.
            target = Math.Max(0, Math.Min(scroll.ScrollableHeight, target));
            double elapsed = Math.Max(0, (DateTime.UtcNow - animationStarted).TotalMilliseconds);
            // Each animation lasts 175 ms and uses a cubic ease-out. Example: halfway through,
            // progress 0.5 gives 1 - 0.5³ = 0.875 of the distance covered.
            double progress = Math.Min(1, elapsed / 175.0);
            double inv = 1 - progress;
            double eased = 1 - inv * inv * inv;
            double next = animationFrom + (target - animationFrom) * eased;
            scroll.ScrollToVerticalOffset(next);
            // Stops at full progress or once within 0.35 px of the target, snapping to the exact
            // target and detaching from per-frame rendering.
            if (progress >= 1 || Math.Abs(target - next) < 0.35)
            {
                scroll.ScrollToVerticalOffset(target);
                moving = false;
                CompositionTarget.Rendering -= frame;
            }
        };
        // Wheel notches accumulate: when an animation is already running, the new delta is added
        // to the pending target instead of the current offset. Example: Delta 120 moves the target
        // 108 px up, and two quick notches move it 216 px. Each notch restarts the timer from the
        // current offset.
        scroll.PreviewMouseWheel += delegate(object sender, MouseWheelEventArgs e)
        {
            if (!moving) target = scroll.VerticalOffset;
            animationFrom = scroll.VerticalOffset;
            target = Math.Max(0, Math.Min(scroll.ScrollableHeight, target - e.Delta * 0.9));
            animationStarted = DateTime.UtcNow;
            moving = true;
            // Removing before adding keeps exactly one subscription, so repeated notches never
            // make the handler run twice per frame.
            if (frame != null) { CompositionTarget.Rendering -= frame; CompositionTarget.Rendering += frame; }
            // Marking the event handled stops the ScrollViewer's own wheel scrolling from also
            // moving the content.
            e.Handled = true;
        };
    }

    /// <summary>
    /// Rebuilds every row from soundBankEntries. The filter is a case-insensitive substring match
    /// on the bank name, and a blank filter shows all banks. The method does nothing before the
    /// list panel exists. When no rows are added, whether because of the filter or because there
    /// are no banks, a hint message is shown instead.
    /// </summary>
    private void RenderSoundBankRows(string filter)
    {
        if (exhaustBankList == null) return;
        exhaustBankList.Children.Clear();
        Color tertiaryText = Color.FromRgb(142, 139, 139);
        bool tr = String.Equals(activeLanguageCode, "tr", StringComparison.OrdinalIgnoreCase);
        foreach (SoundBankInfo bank in soundBankEntries)
        {
            if (!String.IsNullOrWhiteSpace(filter) && bank.Name.IndexOf(filter, StringComparison.OrdinalIgnoreCase) < 0) continue;
            Grid row = new Grid { MinHeight = 68, Margin = new Thickness(0, 0, 0, 1) };
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            StackPanel text = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(10, 7, 10, 7) };
            text.Children.Add(MakePageText(bank.Name, 12, true, Color.FromRgb(218, 216, 219)));
            text.Children.Add(MakePageText(bank.Categories + " · " + bank.EventCount + (tr ? " olay · " : " events · ") + FormatBytes(bank.Size), 11, false, tertiaryText));
            Grid.SetColumn(text, 0);
            row.Children.Add(text);

            Grid actions = new Grid { Width = 185, VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(8, 4, 8, 4) };
            actions.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            actions.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            actions.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            actions.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            Button scopes = CreatePageButton(tr ? "Çaldığı kamyonlar..." : "Trucks using this...", false);
            scopes.Height = 30;
            scopes.Width = 145;
            scopes.MinWidth = 145;
            // Each iteration gets its own captured bank under C# foreach rules, so each button
            // acts on its own row's bank.
            scopes.Click += delegate { ShowBankTruckMenu(scopes, bank); };
            Grid.SetColumn(scopes, 0);
            Grid.SetRow(scopes, 0);
            actions.Children.Add(scopes);

            Button more = CreatePageButton("⋯", false);
            more.Width = 34;
            more.MinWidth = 34;
            more.Height = 30;
            more.Margin = new Thickness(6, 0, 0, 0);
            more.Click += delegate { ShowBankActionsMenu(more, bank); };
            Grid.SetColumn(more, 1);
            Grid.SetRow(more, 0);
            actions.Children.Add(more);

            // A bank in globalSoundBanks counts as one use, plus one for each truck profile
            // listing its relative File. A global bank is always labeled as used by all trucks
            // whatever the profile count. Example: a bank that is not global but sits in 3
            // profiles shows "3 trucks".
            int usageCount = globalSoundBanks.Contains(bank.File) ? 1 : 0;
            foreach (TruckSoundProfile profile in truckSoundProfiles)
                if (profile.Banks.Contains(bank.File)) usageCount++;
            TextBlock usage = MakePageText(usageCount == 0 ? (tr ? "Henüz kullanılmıyor" : "Not in use") : (globalSoundBanks.Contains(bank.File) ? (tr ? "Tüm kamyonlar" : "All trucks") : usageCount + (tr ? " kamyon" : " trucks")), 10, false, Color.FromRgb(132, 128, 134));
            usage.Width = 145;
            usage.TextAlignment = TextAlignment.Center;
            usage.TextTrimming = TextTrimming.CharacterEllipsis;
            usage.HorizontalAlignment = HorizontalAlignment.Left;
            usage.Margin = new Thickness(0, 3, 0, 0);
            Grid.SetColumn(usage, 0);
            Grid.SetRow(usage, 1);
            actions.Children.Add(usage);
            Grid.SetColumn(actions, 1);
            row.Children.Add(actions);

            exhaustBankList.Children.Add(new Border
            {
                BorderBrush = new SolidColorBrush(Color.FromRgb(47, 45, 47)),
                BorderThickness = new Thickness(0, 0, 0, 1),
                Child = row
            });
        }
        if (exhaustBankList.Children.Count == 0)
            exhaustBankList.Children.Add(MakePageText(tr ? "Eklenti klasöründe ses bankası bulunamadı. Ses ekle ile .bank dosyası seçin." : "No sound banks found in the plugin folder. Choose a .bank file with Add sound.", 12, false, tertiaryText));
    }

    /// <summary>
    /// The popup opens below the anchor button and, with StaysOpen false, closes on a click outside
    /// it. The fade animation is dropped when reduceMotion is set. A thin border separates the
    /// delete choice from the two view actions.
    /// </summary>
    private void ShowBankActionsMenu(Button anchor, SoundBankInfo bank)
    {
        bool tr = String.Equals(activeLanguageCode, "tr", StringComparison.OrdinalIgnoreCase);
        StackPanel menuContent = new StackPanel { MinWidth = 210, Background = new SolidColorBrush(Color.FromRgb(29, 27, 31)) };
        Border menuHost = new Border
        {
            Background = menuContent.Background,
            BorderBrush = new SolidColorBrush(Color.FromRgb(62, 58, 65)),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(7),
            Padding = new Thickness(6),
            Child = menuContent
        };
        Popup menu = new Popup
        {
            PlacementTarget = anchor,
            Placement = PlacementMode.Bottom,
            StaysOpen = false,
            AllowsTransparency = true,
            PopupAnimation = reduceMotion ? PopupAnimation.None : PopupAnimation.Fade,
            Child = menuHost
        };
        AddPopupChoice(menuContent, menu, tr ? "Olayları göster" : "Show events", false, delegate { ShowBankEventsDialog(bank); });
        AddPopupChoice(menuContent, menu, tr ? "Klasörde göster" : "Show in folder", false, delegate { OpenBankInFolder(bank); });
        menuContent.Children.Add(new Border { Height = 1, Background = new SolidColorBrush(Color.FromRgb(55, 52, 57)), Margin = new Thickness(4, 3, 4, 3) });
        AddPopupChoice(menuContent, menu, tr ? "Bankayı sil..." : "Delete bank...", false, delegate { DeleteSoundBank(bank); });
        menu.IsOpen = true;
    }

    /// <summary>
    /// Turns the stored relative path back into a disk path. Example: "banks/engine.bank" becomes
    /// pluginRoot\banks\engine.bank on Windows. Returns "" when there is no plugin root or bank is
    /// null.
    /// </summary>
    private string GetBankFilePath(SoundBankInfo bank)
    {
        string pluginRoot = GetSoundPluginDataRoot();
        if (string.IsNullOrWhiteSpace(pluginRoot) || bank == null) return "";
        return Path.Combine(pluginRoot, bank.File.Replace('/', Path.DirectorySeparatorChar));
    }
}
