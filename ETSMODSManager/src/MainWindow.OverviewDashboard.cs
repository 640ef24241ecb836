/*
 * Builds the overview dashboard and refreshes it from the current sound-bank, truck-profile and
 * installation data. BuildOverviewDashboard creates every control once, stores the ones that
 * change in fields and in dictionaries keyed by stat keys and Turkish category names, and returns
 * the panel collapsed. RefreshOverviewDashboard then uses those same keys to relabel everything in
 * the chosen language, recount banks, trucks and events, and animate each category bar. Refresh
 * therefore depends on Build having run first, since it indexes the label dictionaries directly by
 * key.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

internal sealed partial class MainWindow : Window
{
    /// <summary>
    /// Makes a one-pixel horizontal rule in the dashboard's divider colour, with 7 pixels of space
    /// below it.
    /// </summary>
    private Border CreateOverviewDivider()
    {
        return new Border
        {
            Height = 1,
            Background = new SolidColorBrush(Color.FromRgb(48, 46, 46)),
            Margin = new Thickness(0, 0, 0, 7)
        };
    }

    /// <summary>
    /// The panel starts collapsed. RefreshOverviewDashboard makes it visible once at least one
    /// installation entry exists, and overwrites the initial button, stat and heading texts with
    /// language-specific ones.
    /// </summary>
    private StackPanel BuildOverviewDashboard()
    {
        StackPanel dashboard = new StackPanel { Visibility = Visibility.Collapsed, Margin = new Thickness(0, 20, 0, 0) };
        Grid header = new Grid { Margin = new Thickness(0, 0, 0, 18) };
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal };
        overviewPluginFolderButton = CreatePageButton("Eklenti klasörünü aç", false);
        overviewPluginFolderButton.Click += delegate
        {
            // GetOverviewGameEntry returns null only when there are no installation entries, and
            // in that case the click does nothing.
            GameInstallEntry entry = GetOverviewGameEntry();
            if (entry == null) return;
            string pluginFolder = Path.Combine(entry.RootPath, "bin", "win_x64", "plugins", "mivoria-plugin-v1");
            try
            {
                // Creating the folder first lets it be opened even before the plugin has made it.
                // Errors from either step, such as an invalid root path or missing permissions,
                // are caught and shown as a toast with the exception message instead of crashing
                // the window.
                Directory.CreateDirectory(pluginFolder);
                OpenFolder(pluginFolder);
            }
            catch (Exception ex)
            {
                ShowInstallationToast("Klasör açılamadı", ex.Message);
            }
        };
        overviewVersionsButton = CreatePageButton("Eklenti sürümleri...", false);
        overviewVersionsButton.Margin = new Thickness(8, 0, 0, 0);
        overviewVersionsButton.Click += delegate
        {
            GameInstallEntry entry = GetOverviewGameEntry();
            if (entry == null) return;
            // The dialog receives two separate facts: whether the DLL file exists, and the version
            // read from install.json in the plugin's own subfolder.
            string pluginsFolder = Path.Combine(entry.RootPath, "bin", "win_x64", "plugins");
            string dll = Path.Combine(pluginsFolder, "mivoria-plugin-v1.dll");
            string version = ReadPluginVersion(Path.Combine(pluginsFolder, "mivoria-plugin-v1", "install.json"));
            ShowPluginVersionsDialog(entry, File.Exists(dll), version, dll);
        };
        buttons.Children.Add(overviewPluginFolderButton);
        buttons.Children.Add(overviewVersionsButton);
        // The buttons sit in the Auto-width second column, so the empty star column on the left
        // takes the spare width and pushes them to the right edge.
        Grid.SetColumn(buttons, 1);
        header.Children.Add(buttons);
        dashboard.Children.Add(header);

        Grid stats = new Grid { Margin = new Thickness(0, 0, 0, 18) };
        // Three equal star columns, one per stat card. Each divider shares the column of the card
        // to its left and is right-aligned, so it draws on the boundary between two cards.
        for (int i = 0; i < 3; i++) stats.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        // No column is set for this card, so it falls into column 0 by default.
        stats.Children.Add(CreateOverviewStatCard("Ses bankaları", out overviewBankCountValue, out overviewBankCaption, "banks"));
        Border divider0 = new Border { Width = 1, Background = new SolidColorBrush(Color.FromRgb(48, 46, 46)), HorizontalAlignment = HorizontalAlignment.Right };
        Grid.SetColumn(divider0, 0);
        stats.Children.Add(divider0);
        Border card1 = CreateOverviewStatCard("Kendi sesi olan kamyonlar", out overviewTruckCountValue, out overviewTruckCaption, "trucks");
        Grid.SetColumn(card1, 1);
        stats.Children.Add(card1);
        Border divider1 = new Border { Width = 1, Background = new SolidColorBrush(Color.FromRgb(48, 46, 46)), HorizontalAlignment = HorizontalAlignment.Right };
        Grid.SetColumn(divider1, 1);
        stats.Children.Add(divider1);
        Border card2 = CreateOverviewStatCard("Bankalardaki olaylar", out overviewEventCountValue, out overviewEventCaption, "events");
        Grid.SetColumn(card2, 2);
        stats.Children.Add(card2);
        dashboard.Children.Add(stats);

        overviewCategoryHeading = MakePageText("Tüm bankalardaki kategoriler", 12, true, Color.FromRgb(142, 139, 139));
        overviewCategoryHeading.Margin = new Thickness(0, 8, 0, 10);
        dashboard.Children.Add(overviewCategoryHeading);
        StackPanel categories = new StackPanel();
        // These names are the keys for the label, fill and count dictionaries. Refresh looks rows
        // up by exactly these strings, and an event is counted only when ClassifySoundEvent
        // returns one of them.
        AddOverviewCategory(categories, "Motor");
        AddOverviewCategory(categories, "Frenler ve vitesler");
        AddOverviewCategory(categories, "Kabin kumandaları");
        AddOverviewCategory(categories, "Uyarılar ve ortam sesleri");
        AddOverviewCategory(categories, "Navigasyon sesi");
        dashboard.Children.Add(categories);
        return dashboard;
    }

    /// <summary>
    /// The title goes into overviewStatLabels under the key so it can be relabelled later. The
    /// value and caption blocks are handed back through out parameters so the caller can store them
    /// in its own fields.
    /// </summary>
    private Border CreateOverviewStatCard(string label, out TextBlock value, out TextBlock caption, string key)
    {
        StackPanel stack = new StackPanel { Margin = new Thickness(2, 10, 12, 10) };
        TextBlock title = MakePageText(label, 11, true, Color.FromRgb(142, 139, 139));
        overviewStatLabels[key] = title;
        value = MakePageText("0", 25, true, Color.FromRgb(236, 235, 235));
        value.Margin = new Thickness(0, 4, 0, 1);
        caption = MakePageText("", 11, false, Color.FromRgb(142, 139, 139));
        stack.Children.Add(title);
        stack.Children.Add(value);
        stack.Children.Add(caption);
        return new Border { Background = Brushes.Transparent, Padding = new Thickness(0, 0, 12, 0), Child = stack };
    }

    private void AddOverviewCategory(StackPanel host, string name)
    {
        // Each row has a fixed 180-pixel label column, a star-width progress track and a 46-pixel
        // count column. All three changing parts are registered under the category name.
        Grid row = new Grid { Height = 38 };
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(180) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(46) });
        TextBlock label = MakePageText(name, 12, false, Color.FromRgb(184, 181, 184));
        label.VerticalAlignment = VerticalAlignment.Center;
        overviewCategoryLabels[name] = label;
        Grid.SetColumn(label, 0);
        row.Children.Add(label);
        Grid track = new Grid { Height = 3, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(8, 0, 14, 0) };
        track.Children.Add(new Border { Background = new SolidColorBrush(Color.FromRgb(51, 49, 51)), CornerRadius = new CornerRadius(2) });
        // The fill spans the whole track but is scaled horizontally from its left edge, so ScaleX
        // equals the filled fraction. For example, 0.5 draws the left half of the bar, and the
        // initial value of 0 shows an empty track.
        Border fill = new Border { Background = new SolidColorBrush(Color.FromRgb(132, 205, 167)), CornerRadius = new CornerRadius(2), HorizontalAlignment = HorizontalAlignment.Left, RenderTransformOrigin = new Point(0, 0.5), RenderTransform = new ScaleTransform(0, 1) };
        overviewCategoryFills[name] = fill;
        track.Children.Add(fill);
        Grid.SetColumn(track, 1);
        row.Children.Add(track);
        TextBlock count = MakePageText("0/0", 11, false, Color.FromRgb(142, 139, 139));
        count.HorizontalAlignment = HorizontalAlignment.Right;
        count.VerticalAlignment = VerticalAlignment.Center;
        overviewCategoryCounts[name] = count;
        Grid.SetColumn(count, 2);
        row.Children.Add(count);
        host.Children.Add(new Border { BorderBrush = new SolidColorBrush(Color.FromRgb(48, 46, 46)), BorderThickness = new Thickness(0, 0, 0, 1), Child = row });
    }

    /// <summary>
    /// Looks up the entry whose Id matches currentGameId, ignoring case. If none matches, it falls
    /// back to the first entry, and it gives null only when the list is empty.
    /// </summary>
    private GameInstallEntry GetOverviewGameEntry()
    {
        GameInstallEntry game = installationEntries.Find(delegate(GameInstallEntry item)
        {
            return string.Equals(item.Id, currentGameId, StringComparison.OrdinalIgnoreCase);
        });
        if (game != null) return game;
        return installationEntries.Count > 0 ? installationEntries[0] : null;
    }

    /// <summary>
    /// Does nothing until the dashboard has been built. The flag only chooses between the Turkish
    /// and English strings; the counting below is the same for both.
    /// </summary>
    private void RefreshOverviewDashboard(bool turkish)
    {
        if (overviewDashboard == null) return;
        overviewDashboard.Visibility = installationEntries.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
        if (overviewPluginFolderButton != null) overviewPluginFolderButton.Content = turkish ? "Eklenti klasörünü aç" : "Open plugin folder";
        if (overviewVersionsButton != null) overviewVersionsButton.Content = turkish ? "Eklenti sürümleri..." : "Plugin versions...";
        overviewStatLabels["banks"].Text = turkish ? "Egzozlar" : "Exhaust sounds";
        overviewStatLabels["trucks"].Text = turkish ? "Kendi sesi olan kamyonlar" : "Trucks with custom sounds";
        overviewStatLabels["events"].Text = turkish ? "Bankalardaki olaylar" : "Bank events";
        overviewCategoryHeading.Text = turkish ? "Tüm kamyonlarda çalanlar" : "Playing on all trucks";
        overviewCategoryLabels["Motor"].Text = turkish ? "Motor" : "Engine";
        overviewCategoryLabels["Frenler ve vitesler"].Text = turkish ? "Frenler ve vitesler" : "Brakes and gears";
        overviewCategoryLabels["Kabin kumandaları"].Text = turkish ? "Kabin kumandaları" : "Cabin controls";
        overviewCategoryLabels["Uyarılar ve ortam sesleri"].Text = turkish ? "Uyarılar ve ortam sesleri" : "Warnings and ambience";
        overviewCategoryLabels["Navigasyon sesi"].Text = turkish ? "Navigasyon sesi" : "Navigation audio";

        long size = 0; long motorBankSize = 0; int events = 0; int motorBanks = 0;
        foreach (SoundBankInfo bank in soundBankEntries)
        {
            size += bank.Size;
            events += bank.EventCount;
            // A bank counts toward the first card when its Categories text contains "Motor"
            // anywhere, ignoring case, and a null value is treated as empty. For example, Motor
            // banks of 3 MB and 5 MB plus one other bank give a count of 2 and a caption using
            // FormatBytes of 8 MB.
            if ((bank.Categories ?? "").IndexOf("Motor", StringComparison.OrdinalIgnoreCase) >= 0) { motorBanks++; motorBankSize += bank.Size; }
        }
        overviewBankCountValue.Text = motorBanks.ToString(CultureInfo.InvariantCulture);
        overviewBankCaption.Text = motorBanks == 0 ? (turkish ? "Henüz egzoz bankası yok" : "No exhaust banks added") : (motorBanks + (turkish ? " egzoz bankası · " : " exhaust banks · ") + FormatBytes(motorBankSize));
        int trucksWithOwnBanks = 0;
        // A truck counts when its profile has at least one bank assigned. The caption text does
        // not depend on the count.
        foreach (TruckSoundProfile profile in truckSoundProfiles) if (profile.Banks.Count > 0) trucksWithOwnBanks++;
        overviewTruckCountValue.Text = trucksWithOwnBanks.ToString(CultureInfo.InvariantCulture);
        overviewTruckCaption.Text = turkish ? "Banka ataması olan kamyon" : "Trucks with bank assignments";
        overviewEventCountValue.Text = events.ToString(CultureInfo.InvariantCulture);
        overviewEventCaption.Text = turkish ? ".guids dosyalarında tanımlı olay" : "Events listed in .guids files";

        // For each category, totals collects the events found in any known bank. Active collects
        // only the events in banks that are listed in globalSoundBanks and not in
        // disabledGlobalSoundBanks.
        Dictionary<string, HashSet<string>> totals = new Dictionary<string, HashSet<string>>();
        Dictionary<string, HashSet<string>> active = new Dictionary<string, HashSet<string>>();
        foreach (string categoryKey in overviewCategoryLabels.Keys)
        {
            totals[categoryKey] = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            active[categoryKey] = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        }
        foreach (SoundBankInfo bank in soundBankEntries)
        {
            bool bankInGame = globalSoundBanks.Contains(bank.File) && !disabledGlobalSoundBanks.Contains(bank.File);
            foreach (string path in bank.EventPaths)
            {
                string key = ClassifySoundEvent(path);
                // Events with a blank classification, or with a category that has no row here, are
                // left out of both sets.
                if (string.IsNullOrWhiteSpace(key) || !totals.ContainsKey(key)) continue;
                // The key joins the bank file and the event path. The same path in two banks is
                // therefore counted twice, while a repeated path inside one bank collapses to a
                // single entry through the case-insensitive set.
                string eventKey = bank.File + "|" + path;
                totals[key].Add(eventKey);
                if (bankInGame) active[key].Add(eventKey);
            }
        }
        foreach (KeyValuePair<string, Border> entry in overviewCategoryFills)
        {
            int activeCount = active[entry.Key].Count;
            int totalCount = totals[entry.Key].Count;
            overviewCategoryCounts[entry.Key].Text = activeCount.ToString(CultureInfo.InvariantCulture) + "/" + totalCount.ToString(CultureInfo.InvariantCulture);
            ScaleTransform scale = entry.Value.RenderTransform as ScaleTransform;
            // Example: 3 active out of 4 Motor events shows "3/4" and a ratio of 0.75. A total of
            // 0 gives a ratio of 0 instead of dividing by zero, and Min caps the ratio at 1.
            double ratio = totalCount == 0 ? 0 : Math.Min(1, (double)activeCount / totalCount);
            if (scale != null)
            {
                double previousRatio;
                // The bar is only touched on its first refresh or when its ratio moves by more
                // than 0.001. This stops repeated refreshes with unchanged data from restarting
                // the animation.
                if (!overviewCategoryRatios.TryGetValue(entry.Key, out previousRatio) || Math.Abs(previousRatio - ratio) > 0.001)
                {
                    overviewCategoryRatios[entry.Key] = ratio;
                    // Removing any running animation first is required for the reduce-motion
                    // branch. An animated ScaleX outranks a locally set value, so assigning ScaleX
                    // would otherwise have no visible effect.
                    // The shown value is read first: once the animation is removed, ScaleX drops
                    // back to its base value.
                    double shown = scale.ScaleX;
                    scale.BeginAnimation(ScaleTransform.ScaleXProperty, null);
                    // With motion allowed, the bar eases out over 240 ms from the value it was
                    // showing to the new ratio.
                    if (!reduceMotion)
                        scale.BeginAnimation(ScaleTransform.ScaleXProperty, new DoubleAnimation(shown, ratio, TimeSpan.FromMilliseconds(240)) { EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut } });
                    else
                        scale.ScaleX = ratio;
                }
            }
        }
        // The plugin-removed panel is shown only while the current game status key is
        // "pluginMissing". If that panel was never created, this step is skipped.
        if (overviewPluginRemovedPanel != null) overviewPluginRemovedPanel.Visibility = currentGameStatusKey == "pluginMissing" ? Visibility.Visible : Visibility.Collapsed;
    }

    private TextBlock AddOverviewInfoRow(StackPanel host, string label, string value)
    {
        // A row with a 122-pixel label column and a value column that trims overflowing text with
        // an ellipsis. The value TextBlock is returned so the caller can update it in place later.
        Grid row = new Grid { MinHeight = 26, Margin = new Thickness(0, 0, 0, 2) };
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(122) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        TextBlock name = MakePageText(label, 11, true, Color.FromRgb(142, 139, 139));
        name.VerticalAlignment = VerticalAlignment.Center;
        TextBlock valueText = MakePageText(value, 11, true, Color.FromRgb(224, 222, 222));
        valueText.VerticalAlignment = VerticalAlignment.Center;
        valueText.TextTrimming = TextTrimming.CharacterEllipsis;
        Grid.SetColumn(valueText, 1);
        row.Children.Add(name); row.Children.Add(valueText);
        host.Children.Add(row);
        return valueText;
    }
}
