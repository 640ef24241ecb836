/*
 * Builds and edits the per-truck sound bank lists, saves them as JSON for the sound plugin, and
 * builds the installations page with its toast. selectedTruckId picks what RenderTruckBanks shows:
 * "*" means the shared list, any other id means one TruckSoundProfile. Each edit (reorder, toggle,
 * remove, add, rename, delete truck) changes the in-memory lists first. It then calls
 * SaveSoundPacks, which writes sound_packs.json and sends a reload line down the plugin pipe, and
 * then re-renders the affected pages. RefreshInstallations rebuilds installationEntries from Steam
 * libraries plus manual paths and then redraws. RegisterInstallationActionButton keeps new buttons
 * in line with a rescan already running.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.IO.Pipes;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

internal sealed partial class MainWindow : Window
{
    /// <summary>
    /// Rebuilds the bank rows for the current selection from scratch, so every edit handler below
    /// ends by calling it (or RefreshSoundManagerPages) instead of patching rows. It returns early
    /// if the list panel has not been built yet.
    /// </summary>
    void RenderTruckBanks()
    {
        if (truckBankList == null)
            return;
        truckBankList.Children.Clear();
        // "*" is the all-trucks choice. A non-"*" id that matches no profile also leaves selected
        // null, so both cases work on the list GetBankList returns for null.
        bool all = selectedTruckId == "*";
        TruckSoundProfile selected = all
            ? null
            : truckSoundProfiles.Find(delegate(TruckSoundProfile t)
              {
                  return string.Equals(t.Id, selectedTruckId, StringComparison.OrdinalIgnoreCase);
              });
        // The title shows "Kamyon" and the id line is blank when the id matches no profile.
        truckDetailTitle.Text = all ? (string.Equals(activeLanguageCode, "tr", StringComparison.OrdinalIgnoreCase) ? "Tüm kamyonlar" : "All trucks")
            : selected == null ? "Kamyon" : selected.Name;
        truckDetailId.Text = all ? (string.Equals(activeLanguageCode, "tr", StringComparison.OrdinalIgnoreCase) ? "Tüm kamyonlarda, her kamyonun kendi bankalarının altında çalar" : "Plays on all trucks, beneath each truck's own banks")
            : selected == null ? "" : selected.Id;
        // Every render resets the header to view mode, which is how a finished rename closes the
        // name editor.
        truckDetailTitle.Visibility = Visibility.Visible;
        truckDetailNameEditor.Visibility = Visibility.Collapsed;
        truckRenameButton.Content = string.Equals(activeLanguageCode, "tr", StringComparison.OrdinalIgnoreCase) ? "Yeniden adlandır" : "Rename";
        truckRemoveButton.Content = string.Equals(activeLanguageCode, "tr", StringComparison.OrdinalIgnoreCase) ? "Çıkar" : "Remove";
        // Rename and Remove only apply to a real profile, so they are hidden for "*" and for an
        // unmatched id.
        truckRenameButton.Visibility = all || selected == null ? Visibility.Collapsed : Visibility.Visible;
        truckRemoveButton.Visibility = all || selected == null ? Visibility.Collapsed : Visibility.Visible;

        // banks is captured by the row handlers below, so reorder and remove act on this same list
        // object.
        List<string> banks = GetBankList(selected);
        if (banks.Count == 0)
        {
            truckBankList.Children.Add(MakePageText(all ? "Tüm kamyonlarda varsayılan sesler kullanılıyor."
                    : "Bu kamyon için henüz banka yok.", 12, false,
                Color.FromRgb(142, 139, 139)));
            return;
        }
        for (int i = 0; i < banks.Count; i++)
        {
            string file = banks[i];
            // info may be null when a bank file is no longer in soundBankEntries. The row then
            // falls back to the bare file name and an empty category line.
            SoundBankInfo info = soundBankEntries.Find(delegate(SoundBankInfo s)
            {
                return string.Equals(s.File, file, StringComparison.OrdinalIgnoreCase);
            });
            // Tag holds the file path so the Drop handler can tell which row was the target.
            Grid row = new Grid { Height = 58, Tag = file, AllowDrop = true };
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(24) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(24) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            TextBlock grip = MakePageText("⠿", 16, true, Color.FromRgb(112, 108, 116));
            grip.HorizontalAlignment = HorizontalAlignment.Center;
            grip.VerticalAlignment = VerticalAlignment.Center;
            grip.Cursor = Cursors.Hand;
            grip.ToolTip = "Sürükleyerek sırala";
            Grid.SetColumn(grip, 0);
            row.Children.Add(grip);
            // The order number is just the position plus one and is recomputed on each render.
            TextBlock order = MakePageText((i + 1).ToString(), 11, false, Color.FromRgb(142, 139, 139));
            order.HorizontalAlignment = HorizontalAlignment.Center;
            order.VerticalAlignment = VerticalAlignment.Center;
            Grid.SetColumn(order, 1);
            row.Children.Add(order);
            StackPanel labels = new StackPanel { VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(8, 0, 0, 0) };
            labels.Children.Add(MakePageText(info == null ? Path.GetFileName(file) : info.Name, 12, true,
                Color.FromRgb(218, 216, 219)));
            labels.Children.Add(MakePageText(info == null ? "" : info.Categories, 11, false,
                Color.FromRgb(142, 139, 139)));
            Grid.SetColumn(labels, 2);
            row.Children.Add(labels);
            // Each row has its own dragOrigin, set on mouse down over the grip and compared on
            // mouse move.
            Point dragOrigin = new Point();
            grip.PreviewMouseLeftButtonDown += delegate(object sender, MouseButtonEventArgs e)
            {
                dragOrigin = e.GetPosition(grip);
            };
            grip.PreviewMouseMove += delegate(object sender, MouseEventArgs e)
            {
                if (e.LeftButton != MouseButtonState.Pressed)
                    return;
                Point p = e.GetPosition(grip);
                // A drag starts only once the pointer moves past the system drag distance on
                // either axis, so a plain click on the grip does not start one.
                if (Math.Abs(p.X - dragOrigin.X) < SystemParameters.MinimumHorizontalDragDistance
                    && Math.Abs(p.Y - dragOrigin.Y) < SystemParameters.MinimumVerticalDragDistance)
                    return;
                // The custom "TSFMOD.BankFile" format carries the file path. Rows accept only this
                // format, so files dragged in from outside show no drop effect.
                DataObject payload = new DataObject("TSFMOD.BankFile", file);
                DragDrop.DoDragDrop(grip, payload, DragDropEffects.Move);
            };
            row.DragOver += delegate(object sender, DragEventArgs e)
            {
                e.Effects = e.Data.GetDataPresent("TSFMOD.BankFile")
                    ? DragDropEffects.Move : DragDropEffects.None;
                e.Handled = true;
            };
            row.DragEnter += delegate(object sender, DragEventArgs e)
            {
                if (e.Data.GetDataPresent("TSFMOD.BankFile"))
                    row.Background = new SolidColorBrush(Color.FromRgb(46, 37, 53));
            };
            row.DragLeave += delegate
            {
                row.Background = Brushes.Transparent;
            };
            row.Drop += delegate(object sender, DragEventArgs e)
            {
                // The highlight is cleared first so the row does not stay tinted if the drop is
                // rejected below.
                row.Background = Brushes.Transparent;
                string movingFile = e.Data.GetData("TSFMOD.BankFile") as string;
                string targetFile = row.Tag as string;
                // A missing payload, a missing tag, or dropping a row on itself changes nothing.
                if (string.IsNullOrWhiteSpace(movingFile) || string.IsNullOrWhiteSpace(targetFile)
                    || string.Equals(movingFile, targetFile, StringComparison.OrdinalIgnoreCase))
                    return;
                // Both indexes are looked up case-insensitively, matching how file paths are
                // compared everywhere else here.
                int fromIndex = banks.FindIndex(delegate(string value)
                {
                    return string.Equals(value, movingFile, StringComparison.OrdinalIgnoreCase);
                });
                int toIndex = banks.FindIndex(delegate(string value)
                {
                    return string.Equals(value, targetFile, StringComparison.OrdinalIgnoreCase);
                });
                if (fromIndex < 0 || toIndex < 0)
                    return;
                banks.RemoveAt(fromIndex);
                // After the moving item is taken out, a later target shifts down by one. Example:
                // [A,B,C,D] with A dropped on C gives fromIndex 0 and toIndex 2, which becomes 1
                // after removal, so the result is [B,A,C,D]. D dropped on B gives [A,D,B,C]. The
                // dragged bank always lands just before the target.
                if (fromIndex < toIndex)
                    toIndex--;
                banks.Insert(toIndex, movingFile);
                // Saves first, then redraws the profile list and the bank rows so the order
                // numbers match the new order.
                SaveSoundPacks();
                RenderTruckProfiles();
                RenderTruckBanks();
                e.Handled = true;
            };

            StackPanel actions = new StackPanel { Orientation = Orientation.Horizontal,
                VerticalAlignment = VerticalAlignment.Center };
            // Enabled state is kept as a separate list of disabled files, not a flag on each
            // entry. A null profile uses the shared disabled list.
            List<string> disabledList = selected == null ? disabledGlobalSoundBanks : selected.DisabledBanks;
            ToggleButton enabledSwitch = CreatePreferenceSwitch();
            enabledSwitch.IsChecked = !disabledList.Contains(file);
            enabledSwitch.Margin = new Thickness(4);
            enabledSwitch.ToolTip = "Bankayı etkinleştir / devre dışı bırak";
            // Disabled banks are dimmed to 0.48 opacity, both here and in the toggle handlers.
            labels.Opacity = enabledSwitch.IsChecked == true ? 1 : 0.48;
            enabledSwitch.Checked += delegate
            {
                disabledList.Remove(file);
                labels.Opacity = 1;
                SaveSoundPacks();
            };
            enabledSwitch.Unchecked += delegate
            {
                // The Contains guard keeps the disabled list free of duplicates if Unchecked fires
                // more than once.
                if (!disabledList.Contains(file))
                    disabledList.Add(file);
                labels.Opacity = 0.48;
                SaveSoundPacks();
            };
            Button removeButton = CreatePageButton("×", false);
            removeButton.Width = 34;
            removeButton.MinWidth = 34;
            // Removing a bank drops it only from this list. It then refreshes all sound manager
            // pages, not just this one.
            removeButton.Click += delegate
            {
                banks.Remove(file);
                SaveSoundPacks();
                RefreshSoundManagerPages();
            };
            actions.Children.Add(enabledSwitch);
            actions.Children.Add(removeButton);
            Grid.SetColumn(actions, 3);
            row.Children.Add(actions);

            truckBankList.Children.Add(new Border
            {
                BorderBrush = new SolidColorBrush(Color.FromRgb(47, 45, 47)),
                BorderThickness = new Thickness(0, 0, 0, 1),
                Child = row
            });
        }
    }

    /// <summary>
    /// Two-step action on one button. The first call opens the inline name editor and relabels the
    /// buttons to Save and Cancel. A call while the editor is visible commits the name.
    /// </summary>
    void RenameSelectedTruck()
    {
        TruckSoundProfile profile = truckSoundProfiles.Find(delegate(TruckSoundProfile item)
        {
            return string.Equals(item.Id, selectedTruckId, StringComparison.OrdinalIgnoreCase);
        });
        if (profile == null)
            return;
        if (truckDetailNameEditor.Visibility == Visibility.Visible)
        {
            string name = truckDetailNameEditor.Text.Trim();
            // A blank or whitespace-only name is ignored and the editor stays open.
            if (name.Length == 0)
                return;
            profile.Name = name;
            SaveSoundPacks();
            RenderTruckProfiles();
            // The re-render puts the header back into view mode and restores the button labels.
            RenderTruckBanks();
            return;
        }
        truckDetailNameEditor.Text = profile.Name;
        truckDetailTitle.Visibility = Visibility.Collapsed;
        truckDetailNameEditor.Visibility = Visibility.Visible;
        truckRenameButton.Content = string.Equals(activeLanguageCode, "tr", StringComparison.OrdinalIgnoreCase) ? "Kaydet" : "Save";
        truckRemoveButton.Content = string.Equals(activeLanguageCode, "tr", StringComparison.OrdinalIgnoreCase) ? "İptal" : "Cancel";
        truckDetailNameEditor.Focus();
        truckDetailNameEditor.SelectAll();
    }

    /// <summary>
    /// While renaming, this button acts as Cancel: it closes the editor and restores the labels
    /// without touching the profile.
    /// </summary>
    void RemoveSelectedTruck()
    {
        if (truckDetailNameEditor.Visibility == Visibility.Visible)
        {
            truckDetailNameEditor.Visibility = Visibility.Collapsed;
            truckDetailTitle.Visibility = Visibility.Visible;
            truckRenameButton.Content = string.Equals(activeLanguageCode, "tr", StringComparison.OrdinalIgnoreCase) ? "Yeniden adlandır" : "Rename";
            truckRemoveButton.Content = string.Equals(activeLanguageCode, "tr", StringComparison.OrdinalIgnoreCase) ? "Çıkar" : "Remove";
            return;
        }
        TruckSoundProfile profile = truckSoundProfiles.Find(delegate(TruckSoundProfile item)
        {
            return string.Equals(item.Id, selectedTruckId, StringComparison.OrdinalIgnoreCase);
        });
        if (profile == null)
            return;
        bool turkish = string.Equals(activeLanguageCode, "tr", StringComparison.OrdinalIgnoreCase);
        // Nothing is removed unless the themed confirmation returns true.
        if (!ShowThemedConfirmation(turkish ? profile.Name + " çıkarılsın mı?" : "Remove " + profile.Name + "?",
                turkish ? "Bu kamyonun banka atamaları silinir. Bankaların kendisi Ses bankaları sayfasında kalır."
                    : "This truck's bank assignments will be removed. The bank files remain in the sound bank list.",
                turkish ? "Çıkar" : "Remove"))
            return;
        // Only the profile's assignments go away; the bank files stay in soundBankEntries. The
        // selection falls back to "*" so the pages never point at a removed id.
        truckSoundProfiles.Remove(profile);
        selectedTruckId = "*";
        SaveSoundPacks();
        RefreshSoundManagerPages();
    }
    /// <summary>
    /// Shows a popup of known banks to add to the current selection. With no banks known, it opens
    /// the add-banks flow instead.
    /// </summary>
    void ChooseBankForTruck()
    {
        if (soundBankEntries.Count == 0)
        {
            AddSoundBanks();
            return;
        }

        StackPanel list = new StackPanel
        {
            Background = new SolidColorBrush(Color.FromRgb(29, 27, 31)),
            MinWidth = 330,
            MaxHeight = 390
        };
        Border border = new Border
        {
            Background = list.Background,
            BorderBrush = new SolidColorBrush(Color.FromRgb(62, 58, 65)),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(7),
            Padding = new Thickness(5),
            Child = new ScrollViewer { Content = list, VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                MaxHeight = 380 }
        };
        // StaysOpen false closes the popup when the user clicks elsewhere. It opens below the bank
        // list.
        Popup popup = new Popup
        {
            PlacementTarget = truckBankList,
            Placement = PlacementMode.Bottom,
            StaysOpen = false,
            AllowsTransparency = true,
            PopupAnimation = PopupAnimation.Fade,
            Child = border
        };
        foreach (SoundBankInfo item in soundBankEntries)
        {
            // The local copy gives each choice handler its own bank entry.
            SoundBankInfo current = item;
            AddPopupChoice(list, popup, current.Name + "    " + current.Categories, false, delegate
            {
                // The target profile is looked up when a choice is clicked, not when the popup
                // opens.
                TruckSoundProfile selected = selectedTruckId == "*" ? null : truckSoundProfiles.Find(delegate(TruckSoundProfile x)
                {
                    return string.Equals(x.Id, selectedTruckId, StringComparison.OrdinalIgnoreCase);
                });
                // Adding a bank already in the list does nothing, so a bank appears at most once
                // per list.
                if (!GetBankList(selected).Contains(current.File))
                    GetBankList(selected).Add(current.File);
                SaveSoundPacks();
                RenderTruckProfiles();
                RenderTruckBanks();
            });
        }
        popup.IsOpen = true;
    }

    /// <summary>
    /// Writes the whole configuration in one pass. It does nothing if there is no data root.
    /// </summary>
    void SaveSoundPacks()
    {
        string dataRoot = GetSoundPluginDataRoot();
        if (string.IsNullOrWhiteSpace(dataRoot))
            return;
        List<object> globals = new List<object>();
        // Each bank is written with "enabled", the inverse of being in the disabled list. The
        // order of entries follows the list, so reordering a list changes the file.
        foreach (string file in globalSoundBanks)
        {
            globals.Add(new Dictionary<string, object>
            {
                { "file", file },
                { "enabled", !disabledGlobalSoundBanks.Contains(file) }
            });
        }
        List<object> trucks = new List<object>();
        foreach (TruckSoundProfile profile in truckSoundProfiles)
        {
            List<object> banks = new List<object>();
            foreach (string file in profile.Banks)
            {
                banks.Add(new Dictionary<string, object>
                {
                    { "file", file },
                    { "enabled", !profile.DisabledBanks.Contains(file) }
                });
            }
            trucks.Add(new Dictionary<string, object>
            {
                { "vehicle", profile.Id }, { "name", profile.Name }, { "banks", banks }
            });
        }
        // Resulting shape:
        // {"format":2,"global":[{"file":..,"enabled":..}],"trucks":[{"vehicle":id,"name":..,"banks":[..]}]}.
        Dictionary<string, object> config = new Dictionary<string, object>
        {
            { "format", 2 }, { "global", globals }, { "trucks", trucks }
        };
        try
        {
            string json = new JavaScriptSerializer().Serialize(config);
            WriteSoundPackFile(Path.Combine(dataRoot, "sound_packs.json"), json);
            // The same JSON is also written to the legacy data root, but only when that root
            // exists and differs from the main one (compared case-insensitively).
            string legacyRoot = GetLegacySoundPluginDataRoot();
            if (!string.IsNullOrWhiteSpace(legacyRoot)
                && !string.Equals(dataRoot, legacyRoot, StringComparison.OrdinalIgnoreCase))
            {
                WriteSoundPackFile(Path.Combine(legacyRoot, "sound_packs.json"), json);
            }
            // Follow-up steps run only after the main write succeeds. Any exception in this block
            // skips the remaining steps and shows a toast with the exception message instead.
            activeSoundConfigPath = Path.Combine(dataRoot, "sound_packs.json");
            SyncSoundBanksToLegacyPlugin();
            NotifyPluginSoundConfigChanged();
        }
        catch (Exception ex)
        {
            ShowInstallationToast("Ayarlar kaydedilemedi", ex.Message);
        }
    }

    /// <summary>
    /// Writes JSON as UTF-8 without a byte order mark to path + ".tmp", then swaps it in. A failed
    /// write should not leave a half-written target file.
    /// </summary>
    static void WriteSoundPackFile(string path, string json)
    {
        string folder = Path.GetDirectoryName(path);
        Directory.CreateDirectory(folder);
        string temporaryPath = path + ".tmp";
        File.WriteAllText(temporaryPath, json, new System.Text.UTF8Encoding(false));
        if (File.Exists(path))
        {
            string backupPath = path + ".replace-backup";
            try
            {
                // File.Replace swaps the files in one step and keeps the old file as a backup,
                // which is deleted on success.
                File.Replace(temporaryPath, path, backupPath, true);
                if (File.Exists(backupPath))
                    File.Delete(backupPath);
            }
            catch
            {
                // If Replace throws, the fallback deletes the target and moves the temp file in.
                // That fallback is not a single atomic step.
                if (File.Exists(path))
                    File.Delete(path);
                File.Move(temporaryPath, path);
            }
        }
        else
        {
            File.Move(temporaryPath, path);
        }
    }

    /// <summary>
    /// Sends a reload command only when the pipe is connected, the hello was accepted and a writer
    /// exists. Otherwise the change waits until the plugin reads the file on its own.
    /// </summary>
    void NotifyPluginSoundConfigChanged()
    {
        lock (pluginPipeGate)
        {
            try
            {
                if (pluginPipe != null && pluginPipe.IsConnected
                    && pluginPipeHelloAccepted && pluginPipeWriter != null)
                {
                    // Interlocked.Increment gives each request a distinct id even if other threads
                    // also send requests. The message is one JSON line:
                    // {"id":n,"cmd":"reload","args":{}}.
                    pluginPipeWriter.WriteLine("{\"id\":"
                        + Interlocked.Increment(ref pluginRequestId)
                        + ",\"cmd\":\"reload\",\"args\":{}}");
                }
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Creates the installations page in the grid cell at row 1, column 1 of root, starting
    /// collapsed. It also builds the sound manager pages and the toast shown by
    /// ShowInstallationToast.
    /// </summary>
    void BuildInstallationsPage(Grid root)
    {
        // Three rows: the header, a divider line, and a scrolling list that takes the rest of the
        // height.
        installationsContent = new Grid { Margin = new Thickness(40, 23, 40, 26), Visibility = Visibility.Collapsed };
        installationsContent.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        installationsContent.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        installationsContent.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

        Grid header = new Grid { Margin = new Thickness(0, 0, 0, 18) };
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        StackPanel text = new StackPanel { Margin = new Thickness(0, 0, 20, 0) };
        installationsTitleText = MakePageText("Kurulumlar", 19, true, Color.FromRgb(236, 235, 235));
        installationsDescriptionText = MakePageText("MIVORIA Manager'ın yönettiği oyunlar. Steam kitaplıkları otomatik taranır; başka bir kopyayı klasörüyle ekleyin.",
            12, false, Color.FromRgb(142, 139, 139));
        installationsDescriptionText.TextWrapping = TextWrapping.Wrap;
        installationsDescriptionText.MaxWidth = 580;
        installationsDescriptionText.Margin = new Thickness(0, 5, 0, 0);
        text.Children.Add(installationsTitleText);
        text.Children.Add(installationsDescriptionText);
        Grid.SetColumn(text, 0);
        header.Children.Add(text);
        StackPanel actions = new StackPanel { Orientation = Orientation.Horizontal,
            VerticalAlignment = VerticalAlignment.Center };
        installationsRescanButton = CreatePageButton("Yeniden ara", false);
        installationsRescanButton.Margin = new Thickness(0, 0, 10, 0);
        // Registering the buttons lets a running rescan disable them together with other action
        // buttons.
        RegisterInstallationActionButton(installationsRescanButton);
        installationsRescanButton.Click += delegate { StartInstallationsRescan(); };
        installationsAddButton = CreatePageButton("Oyun klasörü ekle...", true);
        RegisterInstallationActionButton(installationsAddButton);
        installationsAddButton.Click += delegate
        {
            AddGameFolder();
        };
        actions.Children.Add(installationsRescanButton);
        actions.Children.Add(installationsAddButton);
        Grid.SetColumn(actions, 1);
        header.Children.Add(actions);
        Grid.SetRow(header, 0);
        installationsContent.Children.Add(header);

        Border line = new Border { Height = 1, Background = new SolidColorBrush(Color.FromRgb(48, 46, 46)),
            Margin = new Thickness(0, 0, 0, 16) };
        Grid.SetRow(line, 1);
        installationsContent.Children.Add(line);

        installationsListPanel = new StackPanel();
        ScrollViewer listScroll = new ScrollViewer { Content = installationsListPanel,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Background = Brushes.Transparent,
            CanContentScroll = false,
            IsDeferredScrollingEnabled = false };
        // CanContentScroll false scrolls by pixels rather than by item, which suits the smooth
        // wheel scrolling added here.
        ApplyDarkScrollStyle(listScroll);
        EnableSmoothWheelScroll(listScroll);
        Grid.SetRow(listScroll, 2);
        installationsContent.Children.Add(listScroll);

        Grid.SetRow(installationsContent, 1);
        Grid.SetColumn(installationsContent, 1);
        root.Children.Add(installationsContent);
        BuildSoundManagerPages(root);

        installationToastTitle = MakePageText("", 13, true, Color.FromRgb(239, 236, 244));
        installationToastDetail = MakePageText("", 11, false, Color.FromRgb(172, 168, 180));
        installationToastDetail.TextWrapping = TextWrapping.Wrap;
        installationToastDetail.MaxWidth = 330;
        StackPanel toastStack = new StackPanel { Margin = new Thickness(13, 11, 15, 11) };
        toastStack.Children.Add(installationToastTitle);
        toastStack.Children.Add(installationToastDetail);
        // The toast starts invisible and collapsed, 12 px low, and the show code animates it in.
        // It sits in the same cell as the page content.
        installationToast = new Border
        {
            MinWidth = 290,
            MaxWidth = 390,
            Background = new SolidColorBrush(Color.FromRgb(34, 32, 39)),
            BorderBrush = new SolidColorBrush(Color.FromRgb(120, 64, 163)),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(8),
            Child = toastStack,
            Opacity = 0,
            Visibility = Visibility.Collapsed,
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Bottom,
            Margin = new Thickness(0, 0, 24, 24),
            RenderTransform = new TranslateTransform { Y = 12 }
        };
        Grid.SetRow(installationToast, 1);
        Grid.SetColumn(installationToast, 1);
        // Z-index 20 keeps the toast above the page contents that share its cell.
        Panel.SetZIndex(installationToast, 20);
        root.Children.Add(installationToast);
        installationToastTimer = new System.Windows.Threading.DispatcherTimer
        {
            Interval = TimeSpan.FromMilliseconds(3000)
        };
        // 3000 ms after it starts, the timer fades the toast out over 220 ms and slides it down 10
        // px.
        installationToastTimer.Tick += delegate
        {
            installationToastTimer.Stop();
            installationToast.BeginAnimation(OpacityProperty,
                new DoubleAnimation(1, 0, TimeSpan.FromMilliseconds(220)));
            TranslateTransform slide = installationToast.RenderTransform as TranslateTransform;
            if (slide != null)
            {
                slide.BeginAnimation(TranslateTransform.YProperty,
                    new DoubleAnimation(0, 10, TimeSpan.FromMilliseconds(220)));
            }
            // A second 240 ms timer collapses the toast just after the 220 ms fade ends, so it
            // stops taking input only once it is invisible.
            System.Windows.Threading.DispatcherTimer hide = new System.Windows.Threading.DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(240)
            };
            hide.Tick += delegate
            {
                hide.Stop();
                installationToast.Visibility = Visibility.Collapsed;
            };
            hide.Start();
        };
    }

    /// <summary>
    /// Rebuilds installationEntries from scratch on every call, so a game removed from disk
    /// disappears on the next scan.
    /// </summary>
    void RefreshInstallations(bool showToast)
    {
        if (installationsListPanel == null)
            return;
        // Ignored paths are loaded before any entry is added.
        LoadIgnoredGamePaths();
        installationEntries.Clear();
        foreach (string library in FindSteamLibraries())
        {
            // Each Steam library is probed for two fixed game folders, flagged true and given a
            // short id and display name.
            AddDetectedGame(Path.Combine(library, "steamapps", "common", "Euro Truck Simulator 2"), "eut2",
                "Euro Truck Simulator 2", true);
            AddDetectedGame(Path.Combine(library, "steamapps", "common", "American Truck Simulator"), "ats",
                "American Truck Simulator", true);
        }
        LoadManualGamePaths();
        // Manual folders are added with empty id and name strings and the flag false.
        foreach (string path in manualGamePaths)
            AddDetectedGame(path, "", "", false);
        RenderInstallations();
        RefreshOverviewText();
        // The toast reports how many entries were found, or that none were found in Steam
        // libraries.
        if (showToast)
        {
            ShowInstallationToast(string.Equals(activeLanguageCode, "tr", StringComparison.OrdinalIgnoreCase) ? "Oyunlar tarandı" : "Games scanned",
                installationEntries.Count == 0 ? (string.Equals(activeLanguageCode, "tr", StringComparison.OrdinalIgnoreCase) ? "Steam kitaplıklarında oyun bulunamadı." : "No games found in Steam libraries.")
                : installationEntries.Count + (string.Equals(activeLanguageCode, "tr", StringComparison.OrdinalIgnoreCase) ? " oyun bulundu." : " game(s) found."));
        }
    }

    /// <summary>
    /// Adds a button to the shared action-button list. A null button is ignored.
    /// </summary>
    void RegisterInstallationActionButton(Button button)
    {
        if (button == null)
            return;
        installationActionButtons.Add(button);
        // If a rescan is already running, the button is disabled at once so it matches the others.
        // Its prior state is recorded only the first time, so a second registration does not
        // overwrite it with false.
        if (!installationsRescanBusy)
            return;
        if (!installationButtonEnabledBeforeRescan.ContainsKey(button))
            installationButtonEnabledBeforeRescan.Add(button, button.IsEnabled);
        button.IsEnabled = false;
    }
}
