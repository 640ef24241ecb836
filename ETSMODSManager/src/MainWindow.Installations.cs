/*
 * Finds, stores and shows the game installations on the installations page. A rescan runs the
 * Steam library search on a worker task. Back on the dispatcher it clears the entry list and adds
 * the Steam-found games first, then the manual folders. Every candidate is filtered against the
 * ignored-path list and deduplicated by its normalized root, and one card is rendered per entry.
 * Manual and ignored paths are kept in two lists mirrored to JSON files: adding a folder removes
 * it from the ignored list, and forgetting one moves it from the manual list to the ignored list.
 * While a rescan runs, the registered action buttons are disabled, and their earlier enabled
 * states are restored when it ends.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

internal sealed partial class MainWindow : Window {
    /// <summary>
    /// Returns early when the state does not change, so a second busy call cannot overwrite the
    /// saved states with the already-disabled values. Each button's IsEnabled is saved before it is
    /// disabled. Restoring then gives each button its own earlier state (for example, an Install
    /// button that was off because the game was running) instead of enabling everything.
    /// </summary>
    private void SetInstallationsRescanBusy(bool busy) {
        if (busy == installationsRescanBusy) {
            return;
        }
        installationsRescanBusy = busy;
        if (busy) {
            foreach (Button button in installationActionButtons) {
                if (button != null) {
                    // Keeps the first saved value when the same button is registered twice;
                    // Dictionary.Add would throw on a duplicate key.
                    if (!installationButtonEnabledBeforeRescan.ContainsKey(button)) {
                        installationButtonEnabledBeforeRescan.Add(button, button.IsEnabled);
                    }
                    button.IsEnabled = false;
                }
            }
            // Swaps the rescan button's text for a horizontal panel holding a spinning glyph and
            // the same label that is restored when the rescan ends.
            if (installationsRescanButton != null) {
                StackPanel content = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
                installationsRescanSpinner = new TextBlock {
                    Text = "\uE895",
                    FontFamily = new FontFamily("Segoe MDL2 Assets"),
                    FontSize = 12,
                    Foreground = new SolidColorBrush(Color.FromRgb(187, 126, 224)),
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(0, 0, 7, 0),
                    RenderTransformOrigin = new Point(0.5, 0.5)
                };
                // The origin set at 0.5,0.5 makes the glyph turn around its centre, one full turn
                // every 420 ms, repeating until the animation is removed.
                RotateTransform spin = new RotateTransform(0);
                installationsRescanSpinner.RenderTransform = spin;
                spin.BeginAnimation(
                    RotateTransform.AngleProperty,
                    new System.Windows.Media.Animation.DoubleAnimation(0, 360, TimeSpan.FromMilliseconds(420)) {
                        RepeatBehavior = System.Windows.Media.Animation.RepeatBehavior.Forever
                    });
                TextBlock label = MakePageText(string.Equals(activeLanguageCode, "tr", StringComparison.OrdinalIgnoreCase) ? "Yeniden ara" : "Rescan", 12, false, Color.FromRgb(178, 174, 183));
                label.VerticalAlignment = VerticalAlignment.Center;
                content.Children.Add(installationsRescanSpinner);
                content.Children.Add(label);
                installationsRescanButton.Content = content;
            }
        } else {
            // Passing null to BeginAnimation detaches the running animation from the angle
            // property, so the forever-repeating clock stops before the spinner is dropped.
            if (installationsRescanSpinner != null) {
                RotateTransform transform = installationsRescanSpinner.RenderTransform as RotateTransform;
                if (transform != null) {
                    transform.BeginAnimation(RotateTransform.AngleProperty, null);
                }
                installationsRescanSpinner = null;
            }
            // Only buttons recorded when the rescan began are restored. Clearing afterwards leaves
            // the dictionary empty for the next rescan.
            foreach (KeyValuePair<Button, bool> pair in installationButtonEnabledBeforeRescan) {
                if (pair.Key != null) {
                    pair.Key.IsEnabled = pair.Value;
                }
            }
            installationButtonEnabledBeforeRescan.Clear();
            if (installationsRescanButton != null) {
                installationsRescanButton.Content = string.Equals(activeLanguageCode, "tr", StringComparison.OrdinalIgnoreCase) ? "Yeniden ara" : "Rescan";
            }
        }
    }

    /// <summary>
    /// A request made while a rescan is running is ignored. The start time is kept so the busy
    /// state can be held for a minimum visible time.
    /// </summary>
    private void StartInstallationsRescan() {
        if (installationsRescanBusy) {
            return;
        }
        long started = DateTime.UtcNow.Ticks;
        SetInstallationsRescanBusy(true);
        // FindSteamLibraries is static and reads only disk and registry, never window state, so it
        // can run on a thread-pool thread.
        Task<List<string>> task = Task<List<string>>.Factory.StartNew(FindSteamLibraries);
        // The continuation runs whether the task succeeded, faulted or was cancelled. All UI work
        // is posted back to the window's Dispatcher, because WPF objects may only be touched on
        // their own thread.
        task.ContinueWith(result => Dispatcher.BeginInvoke(new Action(() => {
            // On failure the old entries and cards stay as they were. Reading result.Result on a
            // faulted task would rethrow, so that branch is skipped.
            bool faulted = result.IsFaulted || result.IsCanceled;
            if (!faulted) {
                // The ignored list must be loaded before any entry is added, because
                // AddDetectedGame filters against it.
                LoadIgnoredGamePaths();
                // Steam roots are added before manual paths. Because duplicate roots are skipped,
                // a manual folder that also lies in a Steam library is listed as Steam-found.
                installationEntries.Clear();
                foreach (string root in result.Result) {
                    // Both game folders are tried in every library. The id and name passed here
                    // take precedence over what the executable check detects.
                    AddDetectedGame(
                        Path.Combine(root, "steamapps", "common", "Euro Truck Simulator 2"),
                        "eut2",
                        "Euro Truck Simulator 2",
                        true);
                    AddDetectedGame(
                        Path.Combine(root, "steamapps", "common", "American Truck Simulator"),
                        "ats",
                        "American Truck Simulator",
                        true);
                }
                LoadManualGamePaths();
                foreach (string manualPath in manualGamePaths) {
                    // Manual paths pass an empty id and name, so AddDetectedGame derives both from
                    // whichever executable it finds.
                    AddDetectedGame(manualPath, "", "", false);
                }
                RenderInstallations();
                RefreshOverviewText();
            }
            // Keeps the busy state visible for at least 320 ms. A scan taking 120 ms leaves 200 ms
            // on the timer. A scan taking 500 ms gives 0, which is clamped to 1 ms so the timer
            // still fires through the dispatcher.
            long elapsedMs = (long)TimeSpan.FromTicks(DateTime.UtcNow.Ticks - started).TotalMilliseconds;
            int remaining = (int)Math.Max(0, 320 - elapsedMs);
            DispatcherTimer finish = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(Math.Max(1, remaining)) };
            // Stopping first makes the tick fire only once. Busy is cleared before the toast so
            // the buttons are usable again when the message appears.
            finish.Tick += (s, args) => {
                finish.Stop();
                SetInstallationsRescanBusy(false);
                if (faulted) {
                    // The base exception unwraps the task's AggregateException. A cancelled task
                    // has no exception, so the detail is empty.
                    ShowInstallationToast(
                        string.Equals(activeLanguageCode, "tr", StringComparison.OrdinalIgnoreCase) ? "Tarama tamamlanamadı" : "Scan failed",
                        result.Exception == null ? "" : result.Exception.GetBaseException().Message);
                } else {
                    // The count is taken after ignored and duplicate paths are filtered out; for
                    // example, two entries give "2 game(s) found."
                    ShowInstallationToast(
                        string.Equals(activeLanguageCode, "tr", StringComparison.OrdinalIgnoreCase) ? "Oyunlar tarandı" : "Games scanned",
                        installationEntries.Count == 0
                            ? (string.Equals(activeLanguageCode, "tr", StringComparison.OrdinalIgnoreCase) ? "Steam kitaplıklarında oyun bulunamadı." : "No games found in Steam libraries.")
                            : installationEntries.Count + (string.Equals(activeLanguageCode, "tr", StringComparison.OrdinalIgnoreCase) ? " oyun bulundu." : " game(s) found."));
                }
            };
            finish.Start();
        })), TaskScheduler.Default);
    }

    /// <summary>
    /// Adds an entry only when the path normalizes to a game root, is not ignored, has an
    /// executable and is not already listed. Each ignored path is normalized before comparison, so
    /// a stored path that points inside a game folder still matches its root.
    /// </summary>
    private void AddDetectedGame(string path, string id, string name, bool steam) {
        string normalized = NormalizeGameRoot(path);
        if (string.IsNullOrEmpty(normalized)) {
            return;
        }
        if (ignoredGamePaths.Exists(delegate(string ignored) {
            return string.Equals(NormalizeGameRoot(ignored), normalized, StringComparison.OrdinalIgnoreCase);
        })) {
            return;
        }
        // The eut2 executable is checked first, so a folder that contains both executables is
        // detected as eut2.
        string executable = GetGameExecutable(normalized, "eurotrucks2.exe");
        string detectedId = "eut2";
        if (executable == null) {
            executable = GetGameExecutable(normalized, "amtrucks.exe");
            detectedId = "ats";
        }
        if (executable == null) {
            return;
        }
        // Roots are compared case-insensitively, matching Windows path rules, so the same folder
        // reached through two libraries is listed once.
        foreach (GameInstallEntry existing in installationEntries) {
            if (string.Equals(existing.RootPath, normalized, StringComparison.OrdinalIgnoreCase)) {
                return;
            }
        }

        GameInstallEntry entry = new GameInstallEntry();
        // A non-empty id or name from the caller wins; otherwise the detected id and its matching
        // display name are used.
        entry.Id = string.IsNullOrEmpty(id) ? detectedId : id;
        entry.Name = string.IsNullOrEmpty(name) ? (detectedId == "ats" ? "American Truck Simulator" : "Euro Truck Simulator 2") : name;
        entry.RootPath = normalized;
        entry.Steam = steam;
        installationEntries.Add(entry);
    }

    /// <summary>
    /// Starting at the given folder, climbs up to five levels and returns the first directory with
    /// a game executable under bin\win_x64. For example, choosing &lt;root&gt;\bin\win_x64 checks
    /// win_x64, then bin, then finds &lt;root&gt; on the third step. Surrounding spaces and quotes
    /// are stripped first, so pasted paths work. Any exception, such as invalid characters or
    /// denied access, yields null.
    /// </summary>
    private static string NormalizeGameRoot(string path) {
        if (string.IsNullOrWhiteSpace(path)) {
            return null;
        }
        try {
            string candidate = Path.GetFullPath(path.Trim().Trim('"'));
            for (int i = 0; i < 5 && !string.IsNullOrEmpty(candidate); i++) {
                if (GetGameExecutable(candidate, "eurotrucks2.exe") != null ||
                    GetGameExecutable(candidate, "amtrucks.exe") != null) {
                    return candidate;
                }
                DirectoryInfo parent = Directory.GetParent(candidate);
                // GetParent returns null at a drive root, which ends the loop through the
                // IsNullOrEmpty check.
                candidate = parent == null ? null : parent.FullName;
            }
        } catch {
        }
        return null;
    }

    /// <summary>
    /// Looks only in the 64-bit bin folder and returns the executable's full path, or null when it
    /// is not there.
    /// </summary>
    private static string GetGameExecutable(string root, string file) {
        string path = Path.Combine(root, "bin", "win_x64", file);
        return File.Exists(path) ? path : null;
    }

    /// <summary>
    /// Collects candidate Steam roots from fixed folders and from the InstallPath registry values,
    /// then adds the extra libraries listed in each root's steamapps\libraryfolders.vdf.
    /// AddSteamLibrary drops blank, missing and repeated roots, so the registry often adds nothing
    /// new.
    /// </summary>
    private static List<string> FindSteamLibraries() {
        List<string> roots = new List<string>();
        AddSteamLibrary(roots, @"D:\Steam");
        AddSteamLibrary(roots, Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Steam"));
        AddSteamLibrary(roots, Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Steam"));
        AddSteamLibrary(roots, ReadSteamInstallPath(Microsoft.Win32.Registry.CurrentUser, @"Software\Valve\Steam"));
        AddSteamLibrary(roots, ReadSteamInstallPath(Microsoft.Win32.Registry.LocalMachine, @"SOFTWARE\WOW6432Node\Valve\Steam"));
        AddSteamLibrary(roots, ReadSteamInstallPath(Microsoft.Win32.Registry.LocalMachine, @"SOFTWARE\Valve\Steam"));

        // Each known root is kept even when it has no library file. Extra libraries are added only
        // if their folder exists and is not already in the list.
        List<string> expanded = new List<string>();
        foreach (string root in roots) {
            expanded.Add(root);
            string libraryFile = Path.Combine(root, "steamapps", "libraryfolders.vdf");
            // An unreadable or malformed library file skips only that root's extra libraries; the
            // other roots are still processed.
            try {
                if (!File.Exists(libraryFile)) {
                    continue;
                }
                string text = File.ReadAllText(libraryFile);
                // Captures the quoted value that follows each "path" key, ignoring case. The file
                // doubles backslashes, so the value is un-escaped: a captured E:\\SteamLibrary
                // becomes E:\SteamLibrary.
                System.Text.RegularExpressions.MatchCollection matches = System.Text.RegularExpressions.Regex.Matches(
                    text,
                    "\\\"path\\\"\\s+\\\"([^\\\"]+)\\\"",
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                foreach (System.Text.RegularExpressions.Match match in matches) {
                    string path = match.Groups[1].Value.Replace("\\\\", "\\");
                    if (Directory.Exists(path) && !expanded.Contains(path)) {
                        expanded.Add(path);
                    }
                }
            } catch {
            }
        }
        return expanded;
    }

    /// <summary>
    /// Returns null when the key is missing or cannot be opened. A missing value becomes an empty
    /// string through Convert.ToString, which AddSteamLibrary then rejects.
    /// </summary>
    private static string ReadSteamInstallPath(Microsoft.Win32.RegistryKey hive, string keyPath) {
        try {
            using (Microsoft.Win32.RegistryKey key = hive.OpenSubKey(keyPath)) {
                return key == null ? null : Convert.ToString(key.GetValue("InstallPath"));
            }
        } catch {
            return null;
        }
    }

    /// <summary>
    /// Existence is checked on the string as given. Environment variables are expanded afterwards,
    /// and the full path is then compared case-insensitively with the roots already collected.
    /// </summary>
    private static void AddSteamLibrary(List<string> roots, string root) {
        if (string.IsNullOrWhiteSpace(root) || !Directory.Exists(root)) {
            return;
        }
        root = Path.GetFullPath(Environment.ExpandEnvironmentVariables(root.Trim()));
        foreach (string existing in roots) {
            if (string.Equals(existing, root, StringComparison.OrdinalIgnoreCase)) {
                return;
            }
        }
        roots.Add(root);
    }

    /// <summary>
    /// The chosen folder does not have to be the game root, because NormalizeGameRoot climbs up to
    /// it from a subfolder.
    /// </summary>
    private void AddGameFolder() {
        using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog()) {
            dialog.Description = string.Equals(activeLanguageCode, "tr", StringComparison.OrdinalIgnoreCase) ? "Oyun klasörünü seçin" : "Select the game folder";
            dialog.ShowNewFolderButton = false;
            dialog.SelectedPath = Directory.Exists(@"D:\Steam\steamapps\common") ? @"D:\Steam\steamapps\common" : Environment.GetFolderPath(Environment.SpecialFolder.MyComputer);
            if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK) {
                return;
            }
            string selected = dialog.SelectedPath;
            string normalized = NormalizeGameRoot(selected);
            if (string.IsNullOrEmpty(normalized)) {
                ShowInstallationToast(string.Equals(activeLanguageCode, "tr", StringComparison.OrdinalIgnoreCase) ? "Oyun bulunamadı" : "No game found", string.Equals(activeLanguageCode, "tr", StringComparison.OrdinalIgnoreCase) ? "Seçilen klasör ETS2 veya ATS oyun dosyalarını içermiyor." : "The selected folder does not contain ETS2 or ATS game files.");
                return;
            }
            // The normalized root is stored rather than the raw selection, so later comparisons
            // against entry roots differ at most in letter case.
            if (!manualGamePaths.Exists(delegate(string p) { return string.Equals(p, normalized, StringComparison.OrdinalIgnoreCase); })) {
                manualGamePaths.Add(normalized);
            }
            // The folder must be removed from the ignored list before the refresh, or
            // AddDetectedGame would skip the folder that was just added. Both lists are saved
            // first so the files match memory.
            ignoredGamePaths.RemoveAll(delegate(string p) { return string.Equals(NormalizeGameRoot(p), normalized, StringComparison.OrdinalIgnoreCase); });
            SaveIgnoredGamePaths();
            SaveManualGamePaths();
            RefreshInstallations(false);
            // The refreshed entry supplies the game's name for the toast; a generic word is used
            // if the refresh did not list the folder.
            GameInstallEntry matched = installationEntries.Find(delegate(GameInstallEntry e) { return string.Equals(e.RootPath, normalized, StringComparison.OrdinalIgnoreCase); });
            ShowInstallationToast((matched == null ? "Oyun" : matched.Name) + (string.Equals(activeLanguageCode, "tr", StringComparison.OrdinalIgnoreCase) ? " eklendi" : " added"), normalized);
        }
    }

    /// <summary>
    /// Reads the file only while the list is empty, so once paths are in memory they are not added
    /// a second time. A missing or malformed file leaves the list as it was.
    /// </summary>
    private void LoadManualGamePaths() {
        if (manualGamePaths.Count > 0) {
            return;
        }
        try {
            string path = GamePathSettingsFile();
            if (!File.Exists(path)) {
                return;
            }
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            string[] loaded = serializer.Deserialize<string[]>(File.ReadAllText(path));
            if (loaded != null) {
                manualGamePaths.AddRange(loaded);
            }
        } catch {
        }
    }

    /// <summary>
    /// Same load-once rule as the manual paths: the file is read only while the ignored list is
    /// empty, and read errors leave it unchanged.
    /// </summary>
    private void LoadIgnoredGamePaths() {
        if (ignoredGamePaths.Count > 0) {
            return;
        }
        try {
            string path = IgnoredGamePathsFile();
            if (!File.Exists(path)) {
                return;
            }
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            string[] loaded = serializer.Deserialize<string[]>(File.ReadAllText(path));
            if (loaded != null) {
                ignoredGamePaths.AddRange(loaded);
            }
        } catch {
        }
    }

    /// <summary>
    /// Creates the folder if needed and writes UTF-8 without a BOM. A failed write is swallowed, so
    /// the in-memory list still applies for this session.
    /// </summary>
    private void SaveIgnoredGamePaths() {
        try {
            string path = IgnoredGamePathsFile();
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            File.WriteAllText(path, serializer.Serialize(ignoredGamePaths), new UTF8Encoding(false));
        } catch {
        }
    }

    /// <summary>
    /// Stored next to games.json in the same folder under the user's local application data.
    /// </summary>
    private static string IgnoredGamePathsFile() {
        return Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "MIVORIA Manager",
            "ignored-games.json");
    }

    /// <summary>
    /// Mirrors SaveIgnoredGamePaths for the manual list; a failure is swallowed and memory stays as
    /// the only current copy.
    /// </summary>
    private void SaveManualGamePaths() {
        try {
            string path = GamePathSettingsFile();
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            File.WriteAllText(path, serializer.Serialize(manualGamePaths), new UTF8Encoding(false));
        } catch {
        }
    }

    private static string GamePathSettingsFile() {
        return Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "MIVORIA Manager",
            "games.json");
    }

    /// <summary>
    /// Rebuilds the whole list. The action-button registry is reset and refilled, so a rescan
    /// disables only the rescan and add buttons plus buttons on the current cards.
    /// </summary>
    private void RenderInstallations() {
        installationsListPanel.Children.Clear();
        installationActionButtons.Clear();
        RegisterInstallationActionButton(installationsRescanButton);
        RegisterInstallationActionButton(installationsAddButton);
        bool turkish = string.Equals(activeLanguageCode, "tr", StringComparison.OrdinalIgnoreCase);
        // With no entries, shows a message and an add-folder button that is registered too, so a
        // rescan also disables it.
        if (installationEntries.Count == 0) {
            StackPanel msg = new StackPanel { Margin = new Thickness(0, 16, 0, 0), MaxWidth = 560 };
            msg.Children.Add(MakePageText(turkish ? "Oyun bulunamadı" : "No games found", 15, true, Color.FromRgb(224, 222, 222)));
            TextBlock text = MakePageText(
                turkish
                    ? "Steam kitaplıklarında iki oyun da bulunamadı. bin\\win_x64\\eurotrucks2.exe veya amtrucks.exe dosyasını içeren oyun klasörünü ekleyin."
                    : "Neither game was found in your Steam libraries. Add the game folder containing bin\\win_x64\\eurotrucks2.exe or amtrucks.exe.",
                12,
                false,
                Color.FromRgb(142, 139, 139));
            text.TextWrapping = TextWrapping.Wrap;
            text.Margin = new Thickness(0, 8, 0, 16);
            msg.Children.Add(text);
            Button add = CreatePageButton(turkish ? "Oyun klasörü ekle..." : "Add game folder...", true);
            add.HorizontalAlignment = HorizontalAlignment.Left;
            add.Click += delegate { AddGameFolder(); };
            RegisterInstallationActionButton(add);
            msg.Children.Add(add);
            installationsListPanel.Children.Add(msg);
            return;
        }

        foreach (GameInstallEntry entry in installationEntries) {
            installationsListPanel.Children.Add(CreateGameCard(entry));
        }
    }

    /// <summary>
    /// Reads plugin files, the game version and the process list when the card is built, so a card
    /// shows that state only as of the last render.
    /// </summary>
    private UIElement CreateGameCard(GameInstallEntry entry) {
        bool turkish = string.Equals(activeLanguageCode, "tr", StringComparison.OrdinalIgnoreCase);
        string pluginFolder = Path.Combine(entry.RootPath, "bin", "win_x64", "plugins");
        string pluginDll = Path.Combine(pluginFolder, "mivoria-plugin-v1.dll");
        string pluginDataRoot = Path.Combine(pluginFolder, "mivoria-plugin-v1");
        // Any id other than "ats" is treated as eut2 when choosing the process name and
        // executable.
        bool running = IsGameProcessRunning(entry.Id == "ats" ? "amtrucks" : "eurotrucks2");
        bool installed = File.Exists(pluginDll);
        // The plugin version comes from install.json in the plugin's data folder; its badge is
        // shown only when the DLL exists and the version is non-empty.
        string pluginVersion = ReadPluginVersion(Path.Combine(pluginDataRoot, "install.json"));
        StackPanel panel = new StackPanel { Margin = new Thickness(18, 15, 18, 15) };

        Grid titleRow = new Grid { Margin = new Thickness(0, 0, 0, 12) };
        titleRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        titleRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        StackPanel titles = new StackPanel();
        titles.Children.Add(MakePageText(entry.Name, 15, true, Color.FromRgb(225, 223, 225)));
        // The game version is the executable's ProductVersion. Any failure leaves it empty, and
        // the subtitle then shows only the source, for example "Found on Steam" instead of "ETS2
        // <version> · Found on Steam".
        string executable = GetGameExecutable(entry.RootPath, entry.Id == "ats" ? "amtrucks.exe" : "eurotrucks2.exe");
        string gameVersion = "";
        try {
            if (executable != null) {
                gameVersion = FileVersionInfo.GetVersionInfo(executable).ProductVersion;
            }
        } catch {
        }
        string source = entry.Steam
            ? (turkish ? "Steam'de bulundu" : "Found on Steam")
            : (turkish ? "Elle eklenen oyun klasörü" : "Custom game folder");
        string versionLabel = entry.Id == "ats" ? "ATS" : "ETS2";
        titles.Children.Add(MakePageText((string.IsNullOrWhiteSpace(gameVersion) ? "" : versionLabel + " " + gameVersion + " · ") + source, 11, false, Color.FromRgb(142, 139, 139)));
        Grid.SetColumn(titles, 0);
        titleRow.Children.Add(titles);

        StackPanel badges = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
        // The numeric argument selects the badge style: running uses 2, not running and the
        // version badge use 0, installed uses 1, and a missing plugin uses 3.
        badges.Children.Add(CreateStatusBadge(
            running ? (turkish ? "Çalışıyor" : "Running") : (turkish ? "Kapalı" : "Not running"),
            running ? 2 : 0));
        badges.Children.Add(CreateStatusBadge(
            installed ? (turkish ? "Bağlı" : "Installed") : (turkish ? "Eklenti kaldırıldı" : "Plugin removed"),
            installed ? 1 : 3));
        if (installed && !string.IsNullOrEmpty(pluginVersion)) {
            badges.Children.Add(CreateStatusBadge((turkish ? "Eklenti " : "Plugin ") + pluginVersion, 0));
        }
        Grid.SetColumn(badges, 1);
        titleRow.Children.Add(badges);
        panel.Children.Add(titleRow);

        // The row has a fixed height, and a long path is cut with an ellipsis; the Open button
        // still opens the full path.
        Grid pathRow = new Grid { Height = 34, Margin = new Thickness(0, 0, 0, 11) };
        pathRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        pathRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        Border pathBox = new Border {
            Background = new SolidColorBrush(Color.FromRgb(27, 26, 27)),
            BorderBrush = new SolidColorBrush(Color.FromRgb(54, 52, 54)),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(5)
        };
        TextBlock pathText = MakePageText(entry.RootPath, 11, false, Color.FromRgb(174, 171, 174));
        pathText.FontFamily = new System.Windows.Media.FontFamily("Consolas");
        pathText.TextTrimming = TextTrimming.CharacterEllipsis;
        pathText.VerticalAlignment = VerticalAlignment.Center;
        pathText.Margin = new Thickness(10, 0, 10, 0);
        pathBox.Child = pathText;
        Grid.SetColumn(pathBox, 0);
        pathRow.Children.Add(pathBox);
        Button openRoot = CreatePageButton(turkish ? "Aç" : "Open", false);
        openRoot.Margin = new Thickness(8, 0, 0, 0);
        openRoot.Click += delegate { OpenFolder(entry.RootPath); };
        RegisterInstallationActionButton(openRoot);
        Grid.SetColumn(openRoot, 1);
        pathRow.Children.Add(openRoot);
        panel.Children.Add(pathRow);

        // Install is disabled while the game runs. Registration records that disabled state, so a
        // rescan restores it disabled rather than enabled.
        Button install = CreatePageButton(installed ? (turkish ? "2.0.6 sürümünü yeniden yükle" : "Reinstall version 2.0.6") : (turkish ? "Eklentiyi yükle" : "Install plugin"), !running);
        install.IsEnabled = !running;
        install.Click += delegate { InstallPluginForGame(entry); };
        RegisterInstallationActionButton(install);
        // The dialog receives the install state and version captured when this card was built, not
        // values read again at click time.
        Button versions = CreatePageButton(turkish ? "Eklenti sürümleri..." : "Plugin versions...", false);
        versions.Margin = new Thickness(8, 0, 0, 0);
        versions.Click += delegate { ShowPluginVersionsDialog(entry, installed, pluginVersion, pluginDll); };
        RegisterInstallationActionButton(versions);
        Button folder = CreatePageButton(turkish ? "Eklenti klasörü" : "Plugin folder", false);
        folder.Margin = new Thickness(8, 0, 0, 0);
        folder.Click += delegate {
            // CreateDirectory does nothing if the folder exists, so the folder can be opened even
            // before the first install. A folder that cannot be created is reported, not thrown.
            try {
                Directory.CreateDirectory(pluginFolder);
                OpenFolder(pluginFolder);
            } catch (Exception ex) {
                ShowInstallationToast(turkish ? "Klasör açılamadı" : "Could not open the folder", ex.Message);
            }
        };
        RegisterInstallationActionButton(folder);
        Button forget = CreatePageButton(turkish ? "Unut" : "Forget", false);
        forget.HorizontalAlignment = HorizontalAlignment.Right;
        forget.IsEnabled = true;
        RegisterInstallationActionButton(forget);
        // Forget deletes nothing on disk. It removes manual paths that normalize to this root and
        // adds the root to the ignored list, so a Steam-found game also stays hidden on later
        // scans until it is added again through AddGameFolder.
        forget.Click += delegate {
            if (!ShowThemedConfirmation(
                    turkish ? "Bu kurulum unutulsun mu?" : "Forget this installation?",
                    turkish
                        ? "Hiçbir şey silinmez. MIVORIA Manager yalnızca bu kurulumu listeden kaldırır; klasörünü seçerek istediğiniz zaman yeniden ekleyebilirsiniz."
                        : "Nothing will be deleted. MIVORIA Manager will only remove this installation from the list. You can add it again by selecting its folder.",
                    turkish ? "Unut" : "Forget")) {
                return;
            }
            manualGamePaths.RemoveAll(delegate(string p) { return string.Equals(NormalizeGameRoot(p), entry.RootPath, StringComparison.OrdinalIgnoreCase); });
            if (!ignoredGamePaths.Exists(delegate(string p) { return string.Equals(NormalizeGameRoot(p), entry.RootPath, StringComparison.OrdinalIgnoreCase); })) {
                ignoredGamePaths.Add(entry.RootPath);
            }
            SaveManualGamePaths();
            SaveIgnoredGamePaths();
            RefreshInstallations(false);
            ShowInstallationToast(turkish ? "Oyun listeden kaldırıldı" : "Game removed from list", entry.RootPath);
        };

        // The footer puts the action buttons in the star column on the left and Forget in the
        // auto-sized column on the right.
        StackPanel actions = new StackPanel { Orientation = Orientation.Horizontal };
        actions.Children.Add(install);
        actions.Children.Add(versions);
        actions.Children.Add(folder);
        Grid footerGrid = new Grid();
        footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        forget.Margin = new Thickness(12, 0, 0, 0);
        Grid.SetColumn(forget, 1);
        footerGrid.Children.Add(forget);
        Grid.SetColumn(actions, 0);
        footerGrid.Children.Add(actions);
        panel.Children.Add(footerGrid);

        return new Border {
            Background = Brushes.Transparent,
            BorderBrush = new SolidColorBrush(Color.FromRgb(48, 46, 46)),
            BorderThickness = new Thickness(0, 0, 0, 1),
            Child = panel,
            Margin = new Thickness(0, 0, 0, 5)
        };
    }

    /// <summary>
    /// Builds a borderless, transparent window owned by and centred on this window, with the
    /// content inside a rounded, shadowed shell. WPF requires WindowStyle.None when
    /// AllowsTransparency is set. The window starts at opacity 0 and an 8 px offset; when it loads
    /// it fades in and slides up over 145 ms. The caller is responsible for showing it.
    /// </summary>
    private Window CreateThemedModal(double width, double height, UIElement content) {
        Border shell = new Border {
            Background = new SolidColorBrush(Color.FromRgb(25, 24, 26)),
            BorderBrush = new SolidColorBrush(Color.FromRgb(63, 59, 67)),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(12),
            Padding = new Thickness(20),
            Child = content,
            Effect = new System.Windows.Media.Effects.DropShadowEffect {
                Color = Colors.Black,
                BlurRadius = 22,
                ShadowDepth = 4,
                Opacity = 0.36
            }
        };
        System.Windows.Media.TranslateTransform slide = new System.Windows.Media.TranslateTransform(0, 8);
        shell.RenderTransform = slide;
        Window dialog = new Window {
            Width = width,
            Height = height,
            Owner = this,
            WindowStyle = WindowStyle.None,
            ResizeMode = ResizeMode.NoResize,
            ShowInTaskbar = false,
            ShowActivated = true,
            AllowsTransparency = true,
            Background = Brushes.Transparent,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            Opacity = 0,
            Content = shell
        };
        dialog.Loaded += delegate {
            dialog.BeginAnimation(UIElement.OpacityProperty, new System.Windows.Media.Animation.DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(145)) {
                EasingFunction = new System.Windows.Media.Animation.CubicEase { EasingMode = System.Windows.Media.Animation.EasingMode.EaseOut }
            });
            slide.BeginAnimation(System.Windows.Media.TranslateTransform.YProperty, new System.Windows.Media.Animation.DoubleAnimation(8, 0, TimeSpan.FromMilliseconds(145)) {
                EasingFunction = new System.Windows.Media.Animation.CubicEase { EasingMode = System.Windows.Media.Animation.EasingMode.EaseOut }
            });
        };
        return dialog;
    }
}
