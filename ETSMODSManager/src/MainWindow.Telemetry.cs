/*
 * Handles the navigation and status parts of the main window. It restyles navigation entries,
 * slides the selection frame, re-applies localized text, and polls the running game for the
 * current truck. RefreshGameTelemetry checks the eurotrucks2 and amtrucks processes and three
 * truck sources on a worker thread, then posts the result to the dispatcher. There it sets the
 * shared current* fields that RenderGameTelemetry and RefreshOverviewText read to fill the footer
 * and overview. The telemetryReadPending flag keeps at most one such read in flight.
 * HideToGameTray and RestoreFromGameTray move the window between a tray icon and the taskbar, and
 * while hidden a two-second timer closes the window once neither game process is found.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using Brush = System.Windows.Media.Brush;
using Color = System.Windows.Media.Color;
using Path = System.IO.Path;
using Point = System.Windows.Point;

internal sealed partial class MainWindow : System.Windows.Window
{

        /// <summary>
        /// Brings one entry's surface colour, text colour, glow and label scale in line with its
        /// Selected and Hovered flags. Each brush and effect is created on the first call and
        /// reused afterwards. Later calls either snap to the target (reduced motion, or window not
        /// loaded yet) or animate from the value currently shown.
        /// </summary>
        private void RenderNavigationItem(NavigationItemVisual item)
        {
            // Selected wins over hovered: a selected entry gets white at alpha 42 (about 16%), a
            // hovered-only entry gets alpha 30 (about 12%), and anything else is transparent.
            Color targetColor = item.Selected || item.Hovered
                ? Color.FromArgb((byte)(item.Selected ? 42 : 30), 255, 255, 255)
                : Colors.Transparent;
            if (item.SurfaceBrush == null)
            {
                // First call: the brush is created already at its target and attached, so nothing
                // animates on initial render.
                item.SurfaceBrush = new SolidColorBrush(targetColor);
                item.Surface.Background = item.SurfaceBrush;
            }
            else if (reduceMotion || !IsLoaded)
            {
                // The running or held animation must be removed with null first; otherwise it
                // keeps overriding the Color assigned on the next line.
                item.SurfaceBrush.BeginAnimation(SolidColorBrush.ColorProperty, null);
                item.SurfaceBrush.Color = targetColor;
            }
            else
            {
                // Animates from the brush's current colour, so a hover that ends halfway fades
                // back from wherever it reached.
                var anim = new ColorAnimation
                {
                    From = item.SurfaceBrush.Color,
                    To = targetColor,
                    Duration = TimeSpan.FromMilliseconds(155),
                    EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
                };
                // SnapshotAndReplace freezes the in-progress value and replaces the old animation,
                // which avoids a jump when hover flips quickly.
                item.SurfaceBrush.BeginAnimation(
                    SolidColorBrush.ColorProperty,
                    anim,
                    HandoffBehavior.SnapshotAndReplace);
            }

            Color textColor = item.Selected || item.Hovered
                ? Color.FromRgb(245, 238, 255)
                : Color.FromRgb(218, 221, 229);
            if (item.TextBrush == null)
            {
                // Same lazy-create pattern as the surface brush, but it targets the label's
                // Foreground.
                item.TextBrush = new SolidColorBrush(textColor);
                item.LabelText.Foreground = item.TextBrush;
            }
            else if (reduceMotion || !IsLoaded)
            {
                item.TextBrush.BeginAnimation(SolidColorBrush.ColorProperty, null);
                item.TextBrush.Color = textColor;
            }
            else
            {
                item.TextBrush.BeginAnimation(
                    SolidColorBrush.ColorProperty,
                    new ColorAnimation
                    {
                        From = item.TextBrush.Color,
                        To = textColor,
                        Duration = TimeSpan.FromMilliseconds(145),
                        EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
                    },
                    HandoffBehavior.SnapshotAndReplace);
            }

            // Only hover produces glow; a selected entry that is not hovered has opacity 0.
            double glowOpacity = item.Hovered ? 0.34 : 0.0;
            if (item.TextGlow == null)
            {
                item.TextGlow = new DropShadowEffect
                {
                    Color = Color.FromRgb(185, 115, 245),
                    BlurRadius = 7,
                    ShadowDepth = 0,
                    Opacity = glowOpacity
                };
            }
            // The effect is reattached on every call, so the label always carries this item's
            // shared DropShadowEffect instance.
            item.LabelText.Effect = item.TextGlow;
            if (reduceMotion || !IsLoaded)
            {
                // The null animation clears any earlier fade so the direct Opacity assignment
                // takes effect.
                item.TextGlow.BeginAnimation(DropShadowEffect.OpacityProperty, null);
                item.TextGlow.Opacity = glowOpacity;
            }
            else
            {
                item.TextGlow.BeginAnimation(
                    DropShadowEffect.OpacityProperty,
                    new DoubleAnimation(
                        item.TextGlow.Opacity,
                        glowOpacity,
                        TimeSpan.FromMilliseconds(145)));
            }

            // Hovered labels grow to 105.5% of their size; all others return to 1.0.
            const double hoverScale = 1.055;
            const double normalScale = 1.0;
            double targetScale = item.Hovered ? hoverScale : normalScale;
            if (reduceMotion || !IsLoaded)
            {
                // Both axes are cleared and then set to the same value so the label never ends up
                // stretched unevenly.
                item.LabelScale.BeginAnimation(ScaleTransform.ScaleXProperty, null);
                item.LabelScale.BeginAnimation(ScaleTransform.ScaleYProperty, null);
                item.LabelScale.ScaleX = item.LabelScale.ScaleY = targetScale;
            }
            else
            {
                // One easing instance serves both axis animations, which keeps X and Y in step
                // over the same 135 ms.
                var ease = new CubicEase { EasingMode = EasingMode.EaseOut };
                item.LabelScale.BeginAnimation(
                    ScaleTransform.ScaleXProperty,
                    new DoubleAnimation(
                        item.LabelScale.ScaleX,
                        targetScale,
                        TimeSpan.FromMilliseconds(135))
                    { EasingFunction = ease },
                    HandoffBehavior.SnapshotAndReplace);
                item.LabelScale.BeginAnimation(
                    ScaleTransform.ScaleYProperty,
                    new DoubleAnimation(
                        item.LabelScale.ScaleY,
                        targetScale,
                        TimeSpan.FromMilliseconds(135))
                    { EasingFunction = ease },
                    HandoffBehavior.SnapshotAndReplace);
            }

            // The accent strip is hidden for every state, selected or not.
            item.Accent.Visibility = Visibility.Collapsed;
            item.AccentVisible = false;
        }

        /// <summary>
        /// Places the selection frame over the selected navigation button, with coordinates taken
        /// relative to navigationHost. It does nothing until all three frame parts exist and a
        /// selected button has loaded, because a button outside the visual tree cannot be
        /// transformed.
        /// </summary>
        private void MoveNavigationSelectionFrame(bool animated)
        {
            if (navigationHost == null || navigationSelectionFrame == null || navigationSelectionTransform == null)
            {
                return;
            }

            // Find returns the first item with Selected set, or null if none is selected.
            NavigationItemVisual selected = navigationItems.Find(delegate(NavigationItemVisual item) { return item.Selected; });
            if (selected == null || !selected.Button.IsLoaded)
            {
                return;
            }

            try
            {
                // TransformToAncestor throws when navigationHost is not an ancestor of the button.
                // The empty catch below then leaves the frame where it was.
                Point position = selected.Button.TransformToAncestor(navigationHost).Transform(new Point(0, 0));
                // Size is set directly even on the animated path, so only the position slides.
                navigationSelectionFrame.Width = selected.Button.ActualWidth;
                navigationSelectionFrame.Height = selected.Button.ActualHeight;

                // Callers pass animated=false to snap, for example at layout time; reduced motion
                // or an unloaded window also forces a snap.
                if (!animated || reduceMotion || !IsLoaded)
                {
                    navigationSelectionTransform.BeginAnimation(TranslateTransform.XProperty, null);
                    navigationSelectionTransform.BeginAnimation(TranslateTransform.YProperty, null);
                    navigationSelectionTransform.X = position.X;
                    navigationSelectionTransform.Y = position.Y;
                    return;
                }

                // Both axes share one 220 ms ease-out and start from the transform's current X and
                // Y.
                var easing = new CubicEase { EasingMode = EasingMode.EaseOut };
                navigationSelectionTransform.BeginAnimation(
                    TranslateTransform.XProperty,
                    new DoubleAnimation(navigationSelectionTransform.X, position.X, TimeSpan.FromMilliseconds(220)) { EasingFunction = easing },
                    HandoffBehavior.SnapshotAndReplace);
                navigationSelectionTransform.BeginAnimation(
                    TranslateTransform.YProperty,
                    new DoubleAnimation(navigationSelectionTransform.Y, position.Y, TimeSpan.FromMilliseconds(220)) { EasingFunction = easing },
                    HandoffBehavior.SnapshotAndReplace);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Re-applies every visible string for activeLanguageCode. Navigation and group labels are
        /// translated using their Turkish text as the key, and preferences text comes from fixed
        /// indexes of the array returned by GetStrings. Installation texts are chosen inline
        /// between Turkish and English. It ends with RefreshOverviewText, so the overview also
        /// follows the new language.
        /// </summary>
        private void UpdateLocalizedText()
        {
            string[] texts = GetStrings(activeLanguageCode);
            foreach (NavigationItemVisual item in navigationItems)
            {
                item.LabelText.Text = TranslateNavigation(item.TurkishLabel, texts, activeLanguageCode);
            }
            foreach (NavigationGroupVisual group in navigationGroups)
            {
                group.Text.Text = TranslateGroup(group.TurkishTitle, texts, activeLanguageCode);
            }
            // The breadcrumb copies the label of the first selected item; without a breadcrumb
            // control the loop changes nothing.
            foreach (NavigationItemVisual item in navigationItems)
            {
                if (item.Selected && activePageBreadcrumb != null)
                {
                    activePageBreadcrumb.Text = TranslateNavigation(item.TurkishLabel, texts, activeLanguageCode);
                    break;
                }
            }
            if (preferencesTitle != null) preferencesTitle.Text = texts[9];
            if (preferencesSubtitle != null) preferencesSubtitle.Text = texts[11];
            if (languageSectionTitle != null) languageSectionTitle.Text = texts[12];
            if (languageOptionTitle != null) languageOptionTitle.Text = texts[12];
            if (languageOptionDescription != null) languageOptionDescription.Text = texts[13];
            // Only the code "tr", in any casing, selects Turkish for the inline strings; every
            // other language code gets English.
            bool turkish = String.Equals(activeLanguageCode, "tr", StringComparison.OrdinalIgnoreCase);
            if (installationsTitleText != null) installationsTitleText.Text = turkish ? "Kurulumlar" : "Installations";
            if (installationsDescriptionText != null) installationsDescriptionText.Text = turkish ? "MIVORIA Manager'ın yönettiği oyunlar. Steam kitaplıkları otomatik taranır; başka bir kopyayı klasörüyle ekleyin." : "Games managed by MIVORIA Manager. Steam libraries are scanned automatically; add another copy by selecting its folder.";
            if (installationsRescanButton != null) installationsRescanButton.Content = turkish ? "Yeniden ara" : "Rescan";
            if (installationsAddButton != null) installationsAddButton.Content = turkish ? "Oyun klasörü ekle..." : "Add game folder...";
            // The installation list is rebuilt only when it is on screen, since its row text
            // depends on the language.
            if (installationsContent != null && installationsContent.Visibility == Visibility.Visible) RenderInstallations();
            UpdatePreferenceLocalization();
            // The entry at index 0 is renamed to texts[14] followed by the Windows language name,
            // itself given in the active language, in parentheses.
            if (languageOptions != null && languageOptions.Count > 0)
            {
                string windowsLanguageName = GetLanguageName(windowsLanguageCode, activeLanguageCode);
                languageOptions[0].NativeName = texts[14] + " (" + windowsLanguageName + ")";
                LanguageOption selectedLanguage = languageList == null ? null : languageList.SelectedItem as LanguageOption;
                // The button shows the selected option's name, or index 0's name when the list is
                // missing or has no selection.
                if (languageButtonText != null) languageButtonText.Text = selectedLanguage == null ? languageOptions[0].NativeName : selectedLanguage.NativeName;
            }
            RefreshOverviewText();
        }

        /// <summary>
        /// Starts a background poll of the game state and returns at once; the UI fields change
        /// later, on the dispatcher.
        /// </summary>
        private void RefreshGameTelemetry()
        {
            // Skips the poll before the footer exists or while a read is pending. The flag is
            // cleared only inside the dispatcher callback, so polls cannot overlap.
            if (footerStatusText == null || telemetryReadPending)
            {
                return;
            }
            telemetryReadPending = true;
            Task.Run(delegate
            {
                // These defaults describe the idle result: status "ready", the default game name,
                // and empty ids.
                string statusKey = "ready";
                string gameName = "Euro Truck Simulator 2";
                string gameId = "";
                string gameBinDirectory = "";
                string truckName = "";
                string truckId = "";
                bool telemetrySessionActive = false;
                try
                {
                    bool ets2Running = IsGameProcessRunning("eurotrucks2");
                    bool atsRunning = IsGameProcessRunning("amtrucks");
                    // When both processes run, the eurotrucks2 side wins: gameName keeps its
                    // default and gameId becomes "eut2".
                    if (atsRunning && !ets2Running) gameName = "American Truck Simulator";
                    if (ets2Running || atsRunning)
                    {
                        gameId = atsRunning && !ets2Running ? "ats" : "eut2";
                        gameBinDirectory = GetRunningGameBinDirectory(gameId);
                        bool pluginConnected;
                        // All three sources are read on every poll; the name is taken from the
                        // plugin, then shared memory, then the log, using the first non-blank one.
                        string pluginTruck = TryReadTruckFromInstalledPlugin(gameId, out pluginConnected);
                        string telemetryTruck = TryReadTruckFromSharedMemory(ets2Running, atsRunning, out telemetrySessionActive);
                        string logVehicleId;
                        string logTruck = TryReadTruckFromPluginLog(gameId, gameBinDirectory, out logVehicleId);
                        if (!String.IsNullOrWhiteSpace(pluginTruck)) truckName = pluginTruck;
                        else if (!String.IsNullOrWhiteSpace(telemetryTruck)) truckName = telemetryTruck;
                        else if (!String.IsNullOrWhiteSpace(logTruck)) truckName = logTruck;
                        if (String.IsNullOrWhiteSpace(truckId) && !String.IsNullOrWhiteSpace(logVehicleId)) truckId = logVehicleId;
                        // The id is read under pluginPipeGate because the pipe side updates
                        // pluginLatestVehicleId; if that value is blank, the id from the log is
                        // used instead.
                        lock (pluginPipeGate) truckId = pluginLatestVehicleId;
                        if (String.IsNullOrWhiteSpace(truckId)) truckId = logVehicleId;
                        // With only an id known, a display name is derived from it through
                        // MakeTruckFriendlyName.
                        if (String.IsNullOrWhiteSpace(truckName) && !String.IsNullOrWhiteSpace(truckId)) truckName = MakeTruckFriendlyName(truckId);
                        // A name means "driving". Without one, "waiting" means the plugin answered
                        // or one of its DLLs is in the plugins folder; otherwise the status is
                        // "pluginMissing".
                        if (!String.IsNullOrWhiteSpace(truckName)) statusKey = "driving";
                        else statusKey = pluginConnected || IsPluginInstalled(gameBinDirectory) ? "waiting" : "pluginMissing";
                    }
                }
                catch
                {
                    // Any failure during detection is reported as "ready", which on the UI thread
                    // clears the truck state and stops the pipe.
                    statusKey = "ready";
                }
                // The captured locals are applied on the dispatcher thread, the only place these
                // fields and controls are changed.
                Dispatcher.BeginInvoke(new System.Action(delegate
                {
                    telemetryReadPending = false;
                    // "ready" means no game process was found, or detection failed, so all
                    // per-session truck state is dropped.
                    if (statusKey == "ready")
                    {
                        currentTruckName = "";
                        currentTruckGameId = "";
                        currentVehicleId = "";
                        telemetrySessionHasVehicle = false;
                        StopPluginPipe();
                    }
                    else if (!String.IsNullOrWhiteSpace(truckName))
                    {
                        currentTruckName = truckName;
                        currentTruckGameId = gameId;
                        telemetrySessionHasVehicle = true;
                        if (!String.IsNullOrWhiteSpace(truckId)) currentVehicleId = truckId;
                        else lock (pluginPipeGate) currentVehicleId = pluginLatestVehicleId;
                        RememberTruckId(currentVehicleId);
                    }
                    else if (telemetrySessionHasVehicle && !String.IsNullOrWhiteSpace(currentTruckName) && String.Equals(currentTruckGameId, gameId, StringComparison.OrdinalIgnoreCase))
                    {
                        statusKey = "driving";
                    }
                    else
                    {
                        // A running game without a known truck, or a different game than before,
                        // clears the previous truck.
                        currentTruckName = "";
                        currentTruckGameId = "";
                        currentVehicleId = "";
                    }
                    // These four fields are what RenderGameTelemetry and RefreshOverviewText read.
                    currentGameStatusKey = statusKey;
                    currentGameName = gameName;
                    currentGameId = gameId;
                    currentGameBinDirectory = gameBinDirectory;
                    RenderGameTelemetry();
                }));
            });
        }

        /// <summary>
        /// Returns the folder of the first matching process whose main module path can be read, or
        /// "" if none can. MainModule can throw, for example when access is denied, so each process
        /// is tried on its own. Each Process reached by the loop is disposed in finally, including
        /// the one that returns.
        /// </summary>
        private static string GetRunningGameBinDirectory(string gameId)
        {
            string processName = gameId == "ats" ? "amtrucks" : "eurotrucks2";
            foreach (Process process in Process.GetProcessesByName(processName))
            {
                try
                {
                    string path = process.MainModule.FileName;
                    string directory = Path.GetDirectoryName(path);
                    if (!String.IsNullOrWhiteSpace(directory)) return directory;
                }
                catch
                {
                }
                finally
                {
                    process.Dispose();
                }
            }
            return "";
        }

        /// <summary>
        /// True when either plugin DLL name exists in the game's plugins folder; a blank directory
        /// gives false.
        /// </summary>
        private static bool IsPluginInstalled(string gameBinDirectory)
        {
            if (String.IsNullOrWhiteSpace(gameBinDirectory)) return false;
            string pluginDirectory = Path.Combine(gameBinDirectory, "plugins");
            return File.Exists(Path.Combine(pluginDirectory, "mivoria-plugin-v1.dll")) || File.Exists(Path.Combine(pluginDirectory, "ts-fmod-plugin-v2.dll"));
        }

        /// <summary>
        /// Scans the end of the plugin log for lines of the form "[CTelemetry] Entered &lt;name&gt;
        /// (vehicle.&lt;id&gt;)". It returns the name from the last such line and puts its id in
        /// vehicleId, or returns null when there is no log, no match or a read error.
        /// </summary>
        private static string TryReadTruckFromPluginLog(string gameId, string gameBinDirectory, out string vehicleId)
        {
            vehicleId = "";
            if (String.IsNullOrWhiteSpace(gameBinDirectory)) return null;
            // The log under the ts-fmod-plugin-v2 folder is checked first. The mivoria-plugin-v1
            // folder is the fallback, and the log file name is the same in both.
            string logPath = Path.Combine(gameBinDirectory, "plugins", "ts-fmod-plugin-v2", "ts-fmod-plugin-v2.log");
            if (!File.Exists(logPath))
            {
                logPath = Path.Combine(gameBinDirectory, "plugins", "mivoria-plugin-v1", "ts-fmod-plugin-v2.log");
                if (!File.Exists(logPath)) return null;
            }
            try
            {
                // ReadWrite and Delete sharing let the log be opened while the game still holds it
                // open for writing.
                using (FileStream stream = new FileStream(logPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                {
                    // Only the last 128 KiB are read. For example, a 200000-byte log starts at
                    // byte 68928, and a smaller log starts at 0.
                    long start = Math.Max(0L, stream.Length - 131072L);
                    stream.Position = start;
                    using (StreamReader reader = new StreamReader(stream, Encoding.UTF8, true))
                    {
                        // After seeking into the middle of the file, the first line is probably
                        // partial, so it is discarded.
                        if (start > 0L) reader.ReadLine();
                        string line;
                        string name = null;
                        while ((line = reader.ReadLine()) != null)
                        {
                            // For "[CTelemetry] Entered Big Rig (vehicle.x1)", group 1 is "Big
                            // Rig" and group 2 is "vehicle.x1". The lazy name stops at the first
                            // whitespace before "(vehicle.".
                            Match match = Regex.Match(line, @"\[CTelemetry\]\s+Entered\s+(.+?)\s+\((vehicle\.[^)]+)\)", RegexOptions.IgnoreCase);
                            if (match.Success && !String.IsNullOrWhiteSpace(match.Groups[1].Value))
                            {
                                // Later matches overwrite earlier ones, so the most recent entry
                                // in the scanned tail wins.
                                name = match.Groups[1].Value.Trim();
                                vehicleId = match.Groups[2].Value.Trim();
                            }
                        }
                        return name;
                    }
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Reads the truck name from a named shared-memory block opened read-only, mapping only its
        /// first 6000 bytes. It returns "brand model" only when the block's flag byte at offset 0
        /// is set, the byte at offset 4 is zero, and the game code matches a running process (1
        /// with eurotrucks2, 2 with amtrucks). Brand and model must also both be non-blank.
        /// </summary>
        private static string TryReadTruckFromSharedMemory(bool ets2Running, bool atsRunning, out bool telemetrySessionActive)
        {
            telemetrySessionActive = false;
            try
            {
                // OpenExisting throws when no such block exists; the catch below turns that, like
                // any other error, into null with the flag false.
                using (MemoryMappedFile file = MemoryMappedFile.OpenExisting("Local\\SCSTelemetry", MemoryMappedFileRights.Read))
                using (MemoryMappedViewAccessor accessor = file.CreateViewAccessor(0, 6000, MemoryMappedFileAccess.Read))
                {
                    bool scsValid = accessor.ReadByte(0) != 0;
                    bool sdkPaused = accessor.ReadByte(4) != 0;
                    uint game = accessor.ReadUInt32(52);
                    string brand = ReadTelemetryString(accessor, 2364);
                    string model = ReadTelemetryString(accessor, 2492);
                    // A stale block left behind by the other game is ignored because its game code
                    // does not match the running process.
                    bool matchingGame = (ets2Running && game == 1) || (atsRunning && game == 2);
                    bool valid = scsValid && !sdkPaused && matchingGame;
                    if (valid && !String.IsNullOrWhiteSpace(brand) && !String.IsNullOrWhiteSpace(model))
                    {
                        telemetrySessionActive = true;
                        // For brand " X " and model "Y", the result is "X Y".
                        return brand.Trim() + " " + model.Trim();
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Maps currentGameStatusKey to footer text, vehicle or game name, and dot brush; any
        /// unrecognized key is shown as Ready. It then refreshes the overview so both views show
        /// the same state.
        /// </summary>
        private void RenderGameTelemetry()
        {
            bool turkish = String.Equals(activeLanguageCode, "tr", StringComparison.OrdinalIgnoreCase);
            string footerStatus;
            string footerVehicle;
            Brush dotBrush;
            if (currentGameStatusKey == "driving")
            {
                footerStatus = turkish ? "Sürüşte" : "Driving";
                footerVehicle = currentTruckName;
                // Driving shows the truck name and uses the ready brush; every other state shows
                // the game name instead.
                dotBrush = statusBrushReady;
            }
            else if (currentGameStatusKey == "pluginMissing")
            {
                footerStatus = turkish ? "Eklenti olmadan çalışıyor" : "Running without plugin";
                footerVehicle = currentGameName;
                dotBrush = statusBrushAbsent;
            }
            else if (currentGameStatusKey == "waiting")
            {
                footerStatus = turkish ? "Oyun açık" : "Game running";
                footerVehicle = currentGameName;
                dotBrush = statusBrushWaiting;
            }
            else
            {
                footerStatus = turkish ? "Hazır" : "Ready";
                footerVehicle = currentGameName;
                dotBrush = statusBrushIdle;
            }
            footerStatusText.Text = footerStatus;
            footerVehicleText.Text = footerVehicle;
            footerStatusDot.Fill = dotBrush;
            RefreshOverviewText();
        }

        /// <summary>
        /// Fills the overview from the shared status fields. It does nothing until the status text
        /// and no-game panel exist. With no installations it shows the welcome and no-game panel
        /// and returns early, whatever the game status.
        /// </summary>
        private void RefreshOverviewText()
        {
            if (overviewStatusText == null || overviewNoGamePanel == null) return;
            bool turkish = String.Equals(activeLanguageCode, "tr", StringComparison.OrdinalIgnoreCase);
            // The dashboard is refreshed before the early return, so it updates even when no game
            // is installed.
            RefreshOverviewDashboard(turkish);
            if (installationEntries.Count == 0)
            {
                overviewStatusText.Visibility = Visibility.Collapsed;
                overviewHeadlineText.Visibility = Visibility.Visible;
                overviewHeadlineText.Text = turkish ? "Hoş geldiniz" : "Welcome";
                overviewDetailText.Visibility = Visibility.Collapsed;
                overviewNoGamePanel.Visibility = Visibility.Visible;
                overviewNoGameTitle.Text = turkish ? "Oyun bulunamadı" : "No game found";
                overviewNoGameDescription.Text = turkish
                    ? "MIVORIA Manager, Steam kitaplıklarınızda Euro Truck Simulator 2 ve American Truck Simulator oyunlarını arar. Oyununuz başka bir yerde yüklüyse klasörünü seçin."
                    : "MIVORIA Manager searches your Steam libraries for Euro Truck Simulator 2 and American Truck Simulator. If your game is installed elsewhere, select its folder.";
                overviewAddGameButton.Content = turkish ? "Oyun klasörünü seç" : "Select game folder";
                if (overviewPluginRemovedPanel != null)
                {
                    overviewPluginRemovedPanel.Visibility = System.Windows.Visibility.Collapsed;
                }
                return;
            }

            overviewStatusText.Visibility = Visibility.Visible;
            overviewHeadlineText.Visibility = Visibility.Visible;
            overviewDetailText.Visibility = Visibility.Visible;
            overviewNoGamePanel.Visibility = Visibility.Collapsed;
            string status = currentGameStatusKey == "driving"
                ? (turkish ? "Sürüşte" : "Driving")
                : currentGameStatusKey == "pluginMissing"
                    ? (turkish ? "Eklenti olmadan çalışıyor" : "Running without plugin")
                    : currentGameStatusKey == "waiting" ? (turkish ? "Oyun açık" : "Game running") : (turkish ? "Hazır" : "Ready");
            // For example, status "Driving" and game "G" give "●  Driving · G".
            overviewStatusText.Text = "●  " + status + " · " + currentGameName;
            // "ready" shares the ready brush with "driving"; "waiting" and any unknown key get the
            // waiting brush.
            overviewStatusText.Foreground = currentGameStatusKey == "driving" || currentGameStatusKey == "ready"
                ? statusBrushReady
                : currentGameStatusKey == "pluginMissing" ? statusBrushAbsent : statusBrushWaiting;
            if (currentGameStatusKey == "driving")
            {
                overviewHeadlineText.Text = turkish ? currentTruckName + " ile yoldasınız" : "On the road in " + currentTruckName;
                overviewDetailText.Text = turkish
                    ? "MIVORIA Manager araç telemetrisini eklentiden alıyor."
                    : "MIVORIA Manager is receiving truck telemetry from the plugin.";
            }
            else if (currentGameStatusKey == "pluginMissing")
            {
                overviewHeadlineText.Text = turkish ? "Eklenti oyundan kaldırıldı" : "The game plugin was removed";
                overviewDetailText.Text = turkish
                    ? "Oyun kendi seslerine döndü. Ses bankalarınızı, kamyonlarınızı ve ince ayarlarınızı yeniden kullanmak için eklentiyi yeniden yükleyin."
                    : "The game has returned to its default sounds. Reinstall the plugin to use your sound banks, trucks and fine tuning again.";
                if (overviewGameVersionValue != null)
                {
                    // A blank bin directory gives "", for which File.Exists is false, so the
                    // version stays blank.
                    string executable = String.IsNullOrWhiteSpace(currentGameBinDirectory) ? "" : Path.Combine(currentGameBinDirectory, currentGameId == "ats" ? "amtrucks.exe" : "eurotrucks2.exe");
                    string gameVersion = "";
                    try
                    {
                        // ProductVersion comes from the executable's version resource; any error
                        // leaves gameVersion empty.
                        if (File.Exists(executable)) gameVersion = FileVersionInfo.GetVersionInfo(executable).ProductVersion;
                    }
                    catch
                    {
                    }
                    // Any game id other than "ats", including an empty one, gets the ETS2 prefix.
                    overviewGameVersionValue.Text = (currentGameId == "ats" ? "ATS " : "ETS2 ") + (String.IsNullOrWhiteSpace(gameVersion) ? "" : gameVersion);
                    string gameLabel = (currentGameId == "ats" ? "ATS" : "ETS2") + (String.IsNullOrWhiteSpace(gameVersion) ? "" : " " + gameVersion);
                    overviewPluginVersionValue.Text = turkish ? "Eklenti 2.0.6, " + gameLabel + " için" : "Plugin 2.0.6 for " + gameLabel;
                    overviewPluginPathValue.Text = String.IsNullOrWhiteSpace(currentGameBinDirectory) ? "" : Path.Combine(currentGameBinDirectory, "plugins", "mivoria-plugin-v1.dll");
                    overviewPluginWarningText.Text = turkish ? "Oyun çalışıyor. Eklentiyi yeniden yüklemek için oyunu kapatın." : "The game is running. Close it before reinstalling the plugin.";
                    overviewReinstallButton.Content = turkish ? "2.0.6 sürümünü yeniden yükle" : "Reinstall version 2.0.6";
                    // Checked only when this method runs, so the button does not re-enable on its
                    // own when the process exits; a later refresh must call this method again.
                    overviewReinstallButton.IsEnabled = !IsGameProcessRunning(currentGameId == "ats" ? "amtrucks" : "eurotrucks2");
                }
            }
            else if (currentGameStatusKey == "waiting")
            {
                overviewHeadlineText.Text = turkish ? "Oyuna bağlanılıyor" : "Connecting to the game";
                overviewDetailText.Text = turkish
                    ? "Lobiye girip sürüşe başladığında kamyon bilgisi burada görünecek."
                    : "Truck details will appear here after entering the world and starting to drive.";
            }
            else
            {
                overviewHeadlineText.Text = turkish ? "Bir sonraki sürüşünüze hazır" : "Ready for your next drive";
                overviewDetailText.Text = turkish ? "Euro Truck Simulator 2" : "Euro Truck Simulator 2";
            }
            if (overviewPluginRemovedPanel != null)
            {
                // The plugin-removed panel is shown only for "pluginMissing" and hidden for every
                // other status.
                overviewPluginRemovedPanel.Visibility = currentGameStatusKey == "pluginMissing" ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Counts matching processes and then disposes every Process object, because only the count
        /// is needed.
        /// </summary>
        private static bool IsGameProcessRunning(string processName)
        {
            Process[] processes = Process.GetProcessesByName(processName);
            bool running = processes.Length > 0;
            foreach (Process process in processes) process.Dispose();
            return running;
        }

        private static bool IsAnyManagedGameRunning()
        {
            return IsGameProcessRunning("eurotrucks2") || IsGameProcessRunning("amtrucks");
        }

        /// <summary>
        /// Hides the window to a notification-area icon while a game runs. The icon and its menu
        /// are built once, and their menu text uses the language in effect at that moment. Each
        /// call then hides the window, shows a balloon and starts the exit monitor. Any exception
        /// falls back to a normal minimized taskbar window.
        /// </summary>
        private void HideToGameTray()
        {
            try
            {
                if (gameSessionTrayIcon == null)
                {
                    bool turkish = String.Equals(activeLanguageCode, "tr", StringComparison.OrdinalIgnoreCase);
                    gameSessionTrayMenu = new ContextMenuStrip();
                    ToolStripMenuItem open = new ToolStripMenuItem(turkish ? "MIVORIA Manager'ı aç" : "Open MIVORIA Manager");
                    ToolStripMenuItem exit = new ToolStripMenuItem(turkish ? "Çıkış" : "Exit");
                    open.Click += delegate { RestoreFromGameTray(); };
                    // Exit refuses while either game process runs. Otherwise
                    // explicitApplicationExit is set before Close so the flag is already true when
                    // closing starts.
                    exit.Click += delegate
                    {
                        if (IsAnyManagedGameRunning())
                        {
                            System.Windows.Forms.MessageBox.Show(
                                turkish ? "ETS2 veya ATS açıkken eklenti bağlantısı korunuyor. Manager, oyun kapanınca otomatik olarak tamamen kapanır." : "The plugin connection stays active while ETS2 or ATS is running. The manager will exit after the game closes.",
                                "MIVORIA Manager", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                            return;
                        }
                        explicitApplicationExit = true;
                        Close();
                    };
                    gameSessionTrayMenu.Items.Add(open);
                    gameSessionTrayMenu.Items.Add(new ToolStripSeparator());
                    gameSessionTrayMenu.Items.Add(exit);
                    gameSessionTrayIcon = new NotifyIcon
                    {
                        Text = "MIVORIA Manager · ETS2/ATS bağlantısı etkin",
                        ContextMenuStrip = gameSessionTrayMenu,
                        Visible = true
                    };
                    try
                    {
                        // Icon extraction can throw; the generic application icon below covers
                        // both a failure and a null result.
                        gameSessionTrayIcon.Icon = System.Drawing.Icon.ExtractAssociatedIcon(Assembly.GetExecutingAssembly().Location);
                    }
                    catch
                    {
                    }
                    if (gameSessionTrayIcon.Icon == null)
                    {
                        gameSessionTrayIcon.Icon = System.Drawing.SystemIcons.Application;
                    }
                    gameSessionTrayIcon.DoubleClick += delegate { RestoreFromGameTray(); };
                }
                gameSessionTrayIcon.Visible = true;
                hiddenToGameTray = true;
                ShowInTaskbar = false;
                Hide();
                bool turkishText = String.Equals(activeLanguageCode, "tr", StringComparison.OrdinalIgnoreCase);
                gameSessionTrayIcon.BalloonTipTitle = "MIVORIA Manager";
                gameSessionTrayIcon.BalloonTipText = turkishText
                    ? "Oyun açık olduğu için eklenti bağlantısı korunuyor. Oyun kapanınca manager otomatik kapanacak."
                    : "The plugin connection stays active while the game is running. The manager exits automatically after the game closes.";
                // The balloon is requested for 3500 ms.
                gameSessionTrayIcon.ShowBalloonTip(3500);
                if (gameSessionTrayMonitor == null)
                {
                    // The timer is created once and runs on the dispatcher thread every 2 seconds.
                    // It closes the window only while still hidden to the tray and no game process
                    // is found.
                    gameSessionTrayMonitor = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
                    gameSessionTrayMonitor.Tick += delegate
                    {
                        if (hiddenToGameTray && !IsAnyManagedGameRunning())
                        {
                            gameSessionTrayMonitor.Stop();
                            explicitApplicationExit = true;
                            Close();
                        }
                    };
                }
                // Started on every hide; RestoreFromGameTray stops it, so auto-exit never fires
                // while the window is visible.
                gameSessionTrayMonitor.Start();
            }
            catch
            {
                // Reverts the flag so the monitor cannot close a window that is still reachable
                // through the taskbar.
                hiddenToGameTray = false;
                ShowInTaskbar = true;
                WindowState = WindowState.Minimized;
            }
        }

        /// <summary>
        /// Undoes HideToGameTray: it stops the exit monitor first, hides the tray icon but keeps it
        /// for the next hide, and brings the window back in front.
        /// </summary>
        private void RestoreFromGameTray()
        {
            hiddenToGameTray = false;
            if (gameSessionTrayMonitor != null) gameSessionTrayMonitor.Stop();
            if (gameSessionTrayIcon != null) gameSessionTrayIcon.Visible = false;
            ShowInTaskbar = true;
            Show();
            if (WindowState == WindowState.Minimized) WindowState = WindowState.Normal;
            Activate();
        }
}
