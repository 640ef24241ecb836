/*
 * Polls a pipe server whose name is built from the game id, to learn the current truck display
 * name and vehicle id, and also builds the language list and localized labels for the window. Each
 * poll runs TryReadTruckFromInstalledPlugin, which connects if needed, sends a hello request with
 * id 1 and starts a background reader thread. That thread parses each JSON line and caches any
 * truck name or vehicle id it finds. A reply with id 1 marked ok completes the handshake, after
 * which each poll sends a status request. All pipe fields are shared between the polling caller
 * and the reader thread and are only touched under pluginPipeGate.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.IO.Compression;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using WinForms = System.Windows.Forms;

    internal sealed partial class MainWindow : Window
    {
        /// <summary>
        /// Hides and disposes the tray icon, then disposes its menu. Each step has its own try, so
        /// a failure on the icon does not stop the menu from being disposed.
        /// </summary>
        private void DisposeGameTray()
        {
            try
            {
                if (gameSessionTrayIcon != null)
                {
                    gameSessionTrayIcon.Visible = false;
                    gameSessionTrayIcon.Dispose();
                }
            }
            catch { }

            try
            {
                if (gameSessionTrayMenu != null)
                    gameSessionTrayMenu.Dispose();
            }
            catch { }

            // The fields are cleared even if Dispose threw, so a second call finds nothing to
            // dispose and does nothing.
            gameSessionTrayIcon = null;
            gameSessionTrayMenu = null;
        }

        // Full-duplex JSON pipe client for the plugin's named pipe server.
        private string TryReadTruckFromInstalledPlugin(string gameId, out bool connected)
        {
            // Meant to be called repeatedly. It never waits for a reply: it returns whatever truck
            // name the reader thread has cached so far. It returns "" while connected with no
            // truck seen yet and null when anything fails. The out flag reports whether the hello
            // handshake has been accepted.
            connected = false;

            // pluginPipeGate guards every plugin pipe field, because ReadPluginPipe updates the
            // same fields from its own thread.
            lock (pluginPipeGate)
            {
                try
                {
                    // Drops a connection whose hello has not been accepted within 15 s. For
                    // example, a pipe connected at t=0 and polled at t=16 s without a reply is
                    // disposed here. pluginPipe is then null, so the next branch reconnects in the
                    // same call.
                    if (pluginPipe != null && pluginPipe.IsConnected && !pluginPipeHelloAccepted &&
                        (DateTime.UtcNow - pluginPipeConnectStarted) > TimeSpan.FromSeconds(15.0))
                    {
                        DisposePluginPipeLocked();
                    }

                    // Reconnects when there is no pipe, the pipe has dropped, or the requested
                    // game id differs (ignoring case). The cached values are cleared first, so a
                    // name from the previous connection or game is never returned for the new one.
                    if (pluginPipe == null || !pluginPipe.IsConnected ||
                        !string.Equals(pluginPipeGameId, gameId, StringComparison.OrdinalIgnoreCase))
                    {
                        DisposePluginPipeLocked();
                        pluginLatestTruck = "";
                        pluginLatestVehicleId = "";

                        NamedPipeClientStream candidate = new NamedPipeClientStream(
                            ".",
                            "ts-fmod-plugin-v2." + gameId,
                            PipeDirection.InOut,
                            // Overlapped, so the reader thread's pending ReadLine does not block
                            // the writes below on the same handle.
                            PipeOptions.Asynchronous);

                        // Waits at most 250 ms for the server. If none answers, the exception
                        // lands in the catch below, the call returns null and the next poll tries
                        // again.
                        candidate.Connect(250);

                        StreamReader reader = new StreamReader(candidate, Encoding.UTF8);
                        // No BOM, and AutoFlush is on, so each request leaves as soon as it is
                        // written. NewLine "\n" gives LF-terminated messages, one JSON object per
                        // line, matching the reader's ReadLine framing.
                        StreamWriter writer = new StreamWriter(candidate, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };

                        // The shared fields are assigned only after Connect succeeded. A failed
                        // attempt therefore leaves them null, as DisposePluginPipeLocked set them.
                        pluginPipe = candidate;
                        pluginPipeReader = reader;
                        pluginPipeWriter = writer;
                        pluginPipeGameId = gameId;
                        pluginPipeConnected = false;
                        pluginPipeHelloAccepted = false;
                        pluginPipeConnectStarted = DateTime.UtcNow;
                        // Starts the request counter at 1 to match the hello written below.
                        pluginRequestId = 1;

                        // The thread receives this specific pipe, reader and game id. Later it can
                        // compare them with the shared fields and ignore its own results once this
                        // connection has been replaced. Being a background thread, it does not
                        // keep the process alive.
                        new Thread(delegate() { ReadPluginPipe(candidate, reader, gameId); }) { IsBackground = true }.Start();
                        // The reader thread treats any reply with id 1 as the handshake answer, so
                        // this id must stay 1.
                        writer.WriteLine("{\"id\":1,\"cmd\":\"hello\",\"args\":{}}");
                    }
                    else if (pluginPipeHelloAccepted)
                    {
                        // Status requests are sent only after the handshake; while the hello is
                        // pending the poll sends nothing. ReadPluginPipe resets the counter to 2,
                        // so ids continue 3, 4, 5 and so on.
                        pluginPipeWriter.WriteLine("{\"id\":" + Interlocked.Increment(ref pluginRequestId) + ",\"cmd\":\"status\",\"args\":{}}");
                    }

                    // Reflects the state at the moment of the call. The poll that opens a
                    // connection always reports false and "", because the hello reply cannot have
                    // been processed yet.
                    connected = pluginPipeConnected;
                    return pluginLatestTruck;
                }
                catch
                {
                    // Any failure, such as a connect timeout or a write to a broken pipe, tears
                    // the connection down so the next poll starts fresh.
                    DisposePluginPipeLocked();

                    connected = false;
                    return null;
                }
            }
        }

        /// <summary>
        /// Runs on its own thread for one connection. It reads LF-terminated JSON lines until end
        /// of stream, disconnection or any exception, and caches values only while its pipe is
        /// still the current one. JavaScriptSerializer turns objects into Dictionary&lt;string,
        /// object&gt; and arrays into object[], which is what the extractors below walk.
        /// </summary>
        private void ReadPluginPipe(NamedPipeClientStream pipe, StreamReader reader, string gameId)
        {
            try
            {
                while (pipe.IsConnected)
                {
                    // Blocks until a full line arrives. It returns null when the server closes the
                    // pipe, which ends the loop.
                    string line = reader.ReadLine();
                    if (line == null)
                        break;

                    if (string.IsNullOrWhiteSpace(line))
                        continue;

                    // A line that is not valid JSON throws. The catch then ends the loop, and
                    // finally closes this connection.
                    object parsed = new JavaScriptSerializer().DeserializeObject(line);
                    // Every message is searched, not only status replies, so any reply that
                    // carries a truck or vehicle id updates the cache.
                    string truckName = ExtractTruckDisplayName(parsed, 0);
                    string vehicleId = ExtractVehicleId(parsed, 0);

                    if (!string.IsNullOrWhiteSpace(truckName))
                    {
                        lock (pluginPipeGate)
                        {
                            // Discards values from a stale thread whose pipe has been replaced or
                            // whose game id no longer matches the current one.
                            if (ReferenceEquals(pluginPipe, pipe) && string.Equals(pluginPipeGameId, gameId, StringComparison.OrdinalIgnoreCase))
                                pluginLatestTruck = truckName;
                        }
                    }
                    if (!string.IsNullOrWhiteSpace(vehicleId))
                    {
                        lock (pluginPipeGate)
                        {
                            if (ReferenceEquals(pluginPipe, pipe) && string.Equals(pluginPipeGameId, gameId, StringComparison.OrdinalIgnoreCase))
                                pluginLatestVehicleId = vehicleId;
                        }
                    }

                    // Only a top-level object whose id converts to 1 is treated as the hello
                    // reply. An id that cannot convert to an int throws and ends the connection.
                    Dictionary<string, object> envelope = parsed as Dictionary<string, object>;
                    object idValue;
                    if (envelope != null && envelope.TryGetValue("id", out idValue) && Convert.ToInt32(idValue, CultureInfo.InvariantCulture) == 1)
                    {
                        object okValue;
                        object resultValue;
                        // ok must stringify to "True", which a JSON true becomes after
                        // deserialization, and result must be present and non-null. For example,
                        // {"id":1,"ok":true,"result":{}} is accepted, while {"id":1,"ok":false} is
                        // rejected.
                        bool accepted = envelope.TryGetValue("ok", out okValue)
                            && string.Equals(Convert.ToString(okValue, CultureInfo.InvariantCulture), "True", StringComparison.OrdinalIgnoreCase)
                            && envelope.TryGetValue("result", out resultValue)
                            && resultValue != null;

                        lock (pluginPipeGate)
                        {
                            // Returning still runs finally, which does nothing for a pipe that is
                            // no longer current.
                            if (!ReferenceEquals(pluginPipe, pipe))
                                return;
                            // On a rejected hello the pipe is disposed and the method returns. The
                            // finally block then still finds this pipe current and clears all
                            // shared fields, so a later poll reconnects.
                            if (!accepted)
                            {
                                pluginPipeConnected = false;
                                try { pipe.Dispose(); } catch { }
                                return;
                            }

                            pluginPipeHelloAccepted = true;
                            pluginPipeConnected = true;
                            // Set to 2 to match the status request sent here, so the poller's next
                            // Interlocked.Increment yields 3.
                            pluginRequestId = 2;
                            if (pluginPipeWriter != null)
                                pluginPipeWriter.WriteLine("{\"id\":2,\"cmd\":\"status\",\"args\":{}}");
                        }
                    }
                }
            }
            catch { }
            finally
            {
                // Only the thread that owns the current pipe clears shared state. A stale thread
                // exiting late therefore cannot tear down a newer connection.
                lock (pluginPipeGate)
                {
                    if (ReferenceEquals(pluginPipe, pipe))
                    {
                        pluginPipeConnected = false;
                        DisposePluginPipeLocked();
                    }
                }
            }
        }

        /// <summary>
        /// Full stop that also forgets the game id and cached values, so the next poll reconnects
        /// and starts from empty results.
        /// </summary>
        private void StopPluginPipe()
        {
            lock (pluginPipeGate)
            {
                DisposePluginPipeLocked();
                pluginPipeGameId = "";
                pluginLatestTruck = "";
                pluginLatestVehicleId = "";
            }
        }

        /// <summary>
        /// The caller must already hold pluginPipeGate. Disposing the reader or writer also closes
        /// the underlying pipe, so later Dispose calls can be redundant or throw. Each call is
        /// wrapped separately so that one failure does not skip the rest.
        /// </summary>
        private void DisposePluginPipeLocked()
        {
            pluginPipeConnected = false;
            pluginPipeHelloAccepted = false;

            try
            {
                if (pluginPipeReader != null)
                    pluginPipeReader.Dispose();
            }
            catch { }

            try
            {
                if (pluginPipeWriter != null)
                    pluginPipeWriter.Dispose();
            }
            catch { }

            try
            {
                if (pluginPipe != null)
                    pluginPipe.Dispose();
            }
            catch { }

            // With the fields null, TryReadTruckFromInstalledPlugin sees no pipe and reconnects on
            // its next call.
            pluginPipeReader = null;
            pluginPipeWriter = null;
            pluginPipe = null;
        }

        /// <summary>
        /// Depth-first search that stops below depth 8, so levels 0 through 8 are visited, and
        /// returns the first non-blank name. Order: name fields on this map, then keys truck,
        /// vehicle, data and result, then all values, then array elements. Example:
        /// {"result":{"truck":{"brand":"Acme","name":"Hauler"}}} finds nothing at the top, recurses
        /// into result, then into truck, where GetTruckDisplayName returns "Acme Hauler".
        /// </summary>
        private static string ExtractTruckDisplayName(object value, int depth)
        {
            if (value == null || depth > 8)
                return null;

            Dictionary<string, object> map = value as Dictionary<string, object>;
            if (map != null)
            {
                string direct = GetTruckDisplayName(map);
                if (!string.IsNullOrWhiteSpace(direct))
                    return direct;

                foreach (KeyValuePair<string, object> pair in map)
                {
                    // Key checks ignore case. In this first pass, keys other than these four are
                    // skipped.
                    if (!pair.Key.Equals("truck", StringComparison.OrdinalIgnoreCase) &&
                        !pair.Key.Equals("vehicle", StringComparison.OrdinalIgnoreCase) &&
                        !pair.Key.Equals("data", StringComparison.OrdinalIgnoreCase) &&
                        !pair.Key.Equals("result", StringComparison.OrdinalIgnoreCase))
                        continue;

                    // A plain scalar stored directly under truck or vehicle is taken as the name
                    // itself. For example, {"truck":"Acme Hauler"} returns "Acme Hauler".
                    if ((pair.Key.Equals("truck", StringComparison.OrdinalIgnoreCase) ||
                         pair.Key.Equals("vehicle", StringComparison.OrdinalIgnoreCase)) &&
                        pair.Value != null &&
                        !(pair.Value is Dictionary<string, object>) &&
                        !(pair.Value is object[]) &&
                        !string.IsNullOrWhiteSpace(pair.Value.ToString()))
                    {
                        return pair.Value.ToString().Trim();
                    }

                    string nested = ExtractTruckDisplayName(pair.Value, depth + 1);
                    if (!string.IsNullOrWhiteSpace(nested))
                        return nested;

                    // Accepts a lone name or model inside a nested map. GetTruckDisplayName, by
                    // contrast, needs both a brand and a name unless an explicit display field
                    // exists.
                    Dictionary<string, object> nestedMap = pair.Value as Dictionary<string, object>;
                    if (nestedMap != null)
                    {
                        object model;
                        if (TryGetValueIgnoreCase(nestedMap, "name", out model) ||
                            TryGetValueIgnoreCase(nestedMap, "model", out model))
                        {
                            if (model != null && !string.IsNullOrWhiteSpace(model.ToString()))
                                return model.ToString().Trim();
                        }
                    }
                }

                // Second pass over every value, so a name nested under any other key is still
                // found, just after the preferred keys.
                foreach (object item in map.Values)
                {
                    string nested = ExtractTruckDisplayName(item, depth + 1);
                    if (!string.IsNullOrWhiteSpace(nested))
                        return nested;
                }
            }

            object[] array = value as object[];
            if (array != null)
            {
                foreach (object item in array)
                {
                    string nested = ExtractTruckDisplayName(item, depth + 1);
                    if (!string.IsNullOrWhiteSpace(nested))
                        return nested;
                }
            }

            return null;
        }

        /// <summary>
        /// Finds the first scalar under an id-like key whose trimmed text contains a dot; the dot
        /// test alone decides acceptance. Example: the envelope's "id":1 becomes "1", which has no
        /// dot and is skipped, while "vehicle_id":"vehicle.abc" is returned. Nested maps and arrays
        /// under those keys are not read as ids but are searched in the recursive pass below.
        /// </summary>
        private static string ExtractVehicleId(object value, int depth)
        {
            if (value == null || depth > 8)
                return null;

            Dictionary<string, object> map = value as Dictionary<string, object>;
            if (map != null)
            {
                foreach (KeyValuePair<string, object> pair in map)
                {
                    if (pair.Value == null)
                        continue;
                    if (!pair.Key.Equals("vehicle_id", StringComparison.OrdinalIgnoreCase) &&
                        !pair.Key.Equals("truck_id", StringComparison.OrdinalIgnoreCase) &&
                        !pair.Key.Equals("vehicleId", StringComparison.OrdinalIgnoreCase) &&
                        !pair.Key.Equals("truckId", StringComparison.OrdinalIgnoreCase) &&
                        !pair.Key.Equals("vehicle", StringComparison.OrdinalIgnoreCase) &&
                        !pair.Key.Equals("id", StringComparison.OrdinalIgnoreCase))
                        continue;
                    if (pair.Value is Dictionary<string, object> || pair.Value is object[])
                        continue;

                    string direct = pair.Value.ToString().Trim();
                    if (direct.StartsWith("vehicle.", StringComparison.OrdinalIgnoreCase) || direct.IndexOf('.') >= 0)
                        return direct;
                }

                // Recurses into every value, with the same depth limit of 8 as
                // ExtractTruckDisplayName.
                foreach (object item in map.Values)
                {
                    string nested = ExtractVehicleId(item, depth + 1);
                    if (!string.IsNullOrWhiteSpace(nested))
                        return nested;
                }
            }

            object[] array = value as object[];
            if (array != null)
            {
                foreach (object item in array)
                {
                    string nested = ExtractVehicleId(item, depth + 1);
                    if (!string.IsNullOrWhiteSpace(nested))
                        return nested;
                }
            }

            return null;
        }

        /// <summary>
        /// An explicit display field wins. Otherwise brand and name are joined. Example: brand
        /// "Acme" with name "Hauler" gives "Acme Hauler", while name "Acme Hauler" is returned as
        /// is, because it already starts with the brand. Because || short-circuits, only the first
        /// of the three display keys present is checked; if that value is blank, the brand and name
        /// path is used.
        /// </summary>
        private static string GetTruckDisplayName(Dictionary<string, object> truck)
        {
            if (truck == null)
                return null;

            object display;
            if (TryGetValueIgnoreCase(truck, "display_name", out display) ||
                TryGetValueIgnoreCase(truck, "truck_name", out display) ||
                TryGetValueIgnoreCase(truck, "vehicle_name", out display))
            {
                if (display != null && !(display is Dictionary<string, object>) && !string.IsNullOrWhiteSpace(display.ToString()))
                    return display.ToString().Trim();
            }

            object brandValue = null;
            object nameValue = null;
            TryGetValueIgnoreCase(truck, "brand", out brandValue);
            // Fallback keys are tried only when the earlier key is missing or holds null. A
            // present but empty value stops the fallback and leads to a null result.
            if (brandValue == null)
                TryGetValueIgnoreCase(truck, "truck_brand", out brandValue);

            TryGetValueIgnoreCase(truck, "name", out nameValue);
            if (nameValue == null)
                TryGetValueIgnoreCase(truck, "model", out nameValue);
            if (nameValue == null)
                TryGetValueIgnoreCase(truck, "truck_model", out nameValue);

            string brand = brandValue == null ? "" : brandValue.ToString().Trim();
            string name = nameValue == null ? "" : nameValue.ToString().Trim();

            // Without both a brand and a name this returns null, leaving the caller to search
            // further.
            if (brand.Length > 0 && name.Length > 0)
            {
                if (name.StartsWith(brand, StringComparison.OrdinalIgnoreCase))
                    return name;

                return brand + " " + name;
            }

            return null;
        }

        /// <summary>
        /// Tries an exact lookup through the dictionary's own comparer first, then a linear scan
        /// ignoring case. When keys differ only by case, the first one enumerated wins.
        /// </summary>
        private static bool TryGetValueIgnoreCase(Dictionary<string, object> values, string key, out object value)
        {
            if (values.TryGetValue(key, out value))
                return true;

            foreach (KeyValuePair<string, object> pair in values)
            {
                if (string.Equals(pair.Key, key, StringComparison.OrdinalIgnoreCase))
                {
                    value = pair.Value;
                    return true;
                }
            }

            value = null;
            return false;
        }
        /// <summary>
        /// Reads a fixed 64-byte field at offset in the shared memory view; offset plus 64 must lie
        /// within the view. Decoding stops at the first zero byte. Without one, all 64 bytes are
        /// decoded. The text is then trimmed.
        /// </summary>
        private static string ReadTelemetryString(MemoryMappedViewAccessor view, long offset)
        {
            byte[] bytes = new byte[64];
            view.ReadArray<byte>(offset, bytes, 0, bytes.Length);
            int end = Array.IndexOf<byte>(bytes, 0);
            if (end < 0) end = bytes.Length;
            return Encoding.UTF8.GetString(bytes, 0, end).Trim();
        }

        /// <summary>
        /// Uses the UI culture's two-letter code, falling back to the current culture. "en" maps to
        /// "en-GB", because the supported list offers only en-GB. Any other code must match a
        /// supported entry, otherwise "en-GB" is returned. For example, "de" gives "de" and "ja"
        /// gives "en-GB".
        /// </summary>
        private static string DetectWindowsLanguage()
        {
            string current = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            if (string.IsNullOrEmpty(current)) current = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
            if (string.Equals(current, "en", StringComparison.OrdinalIgnoreCase)) return "en-GB";
            foreach (LanguageOption option in CreateSupportedLanguages())
                if (string.Equals(option.Code, current, StringComparison.OrdinalIgnoreCase)) return option.Code;
            return "en-GB";
        }

        /// <summary>
        /// Labels are keyed by their Turkish text. The caller's strings array must hold entries at
        /// indices 3 through 10. The last three labels offer only Turkish or English. Unknown
        /// labels come back unchanged.
        /// </summary>
        private static string TranslateNavigation(string turkishLabel, string[] strings, string languageCode)
        {
            switch (turkishLabel)
            {
                case "Genel bakış": return strings[3];
                case "Egzoz sesleri": return TranslateAudioCategory(languageCode, true);
                case "Navigasyon sesleri": return TranslateAudioCategory(languageCode, false);
                case "Ses bankaları": return strings[4];
                case "Kamyonlar": return strings[5];
                case "İnce ayar": return strings[6];
                case "Canlı": return strings[7];
                case "Kurulumlar": return strings[8];
                case "Tercihler": return strings[9];
                case "Hakkında": return strings[10];
                case "Para": return string.Equals(languageCode, "tr", StringComparison.OrdinalIgnoreCase) ? "Para" : "Money";
                case "Seviye": return string.Equals(languageCode, "tr", StringComparison.OrdinalIgnoreCase) ? "Seviye" : "Level";
                case "Tanrımodu": return string.Equals(languageCode, "tr", StringComparison.OrdinalIgnoreCase) ? "Tanrımodu" : "God mode";
                default: return turkishLabel;
            }
        }

        /// <summary>
        /// The switch matches codes exactly and with case. "en-GB", and any code not listed, get
        /// the English default.
        /// </summary>
        private static string TranslateAudioCategory(string languageCode, bool exhaust)
        {
            switch (languageCode)
            {
                case "tr": return exhaust ? "Egzoz sesleri" : "Navigasyon sesleri";
                case "de": return exhaust ? "Auspuffklänge" : "Navigationsansagen";
                case "fr": return exhaust ? "Sons d’échappement" : "Sons de navigation";
                case "es": return exhaust ? "Sonidos de escape" : "Sonidos de navegación";
                case "pl": return exhaust ? "Dźwięki wydechu" : "Dźwięki nawigacji";
                case "sv": return exhaust ? "Avgasljud" : "Navigationsljud";
                case "ar": return exhaust ? "أصوات العادم" : "أصوات الملاحة";
                case "nl": return exhaust ? "Uitlaatgeluiden" : "Navigatiegeluiden";
                case "it": return exhaust ? "Suoni di scarico" : "Suoni di navigazione";
                case "pt": return exhaust ? "Sons do escape" : "Sons de navegação";
                case "da": return exhaust ? "Udstødningslyde" : "Navigationslyde";
                case "nb": return exhaust ? "Eksoslyder" : "Navigasjonslyder";
                case "fi": return exhaust ? "Pakokaasuäänet" : "Navigointiäänet";
                case "cs": return exhaust ? "Zvuky výfuku" : "Navigační zvuky";
                case "ro": return exhaust ? "Sunete de evacuare" : "Sunete de navigație";
                case "el": return exhaust ? "Ήχοι εξάτμισης" : "Ήχοι πλοήγησης";
                case "hu": return exhaust ? "Kipufogóhangok" : "Navigációs hangok";
                case "uk": return exhaust ? "Звуки вихлопу" : "Навігаційні звуки";
                default: return exhaust ? "Exhaust sounds" : "Navigation sounds";
            }
        }

        /// <summary>
        /// Uses strings[0] to strings[2] for three groups and the switch below for the fourth. Any
        /// other title is returned unchanged.
        /// </summary>
        private static string TranslateGroup(string turkishTitle, string[] strings, string languageCode)
        {
            if (turkishTitle == "Ses") return strings[0];
            if (turkishTitle == "Hile") return TranslateCheatGroup(languageCode);
            if (turkishTitle == "Oyun") return strings[1];
            if (turkishTitle == "Uygulama") return strings[2];
            return turkishTitle;
        }

        private static string TranslateCheatGroup(string languageCode)
        {
            switch (languageCode)
            {
                case "tr": return "Hile";
                case "de": return "Cheats";
                case "fr": return "Triche";
                case "es": return "Trucos";
                case "pl": return "Oszustwa";
                case "sv": return "Fusk";
                case "ar": return "غش";
                case "nl": return "Cheats";
                case "it": return "Trucchi";
                case "pt": return "Batotas";
                case "da": return "Snyd";
                case "nb": return "Juks";
                case "fi": return "Huijaukset";
                case "cs": return "Cheaty";
                case "ro": return "Trucuri";
                case "el": return "Cheats";
                case "hu": return "Csalások";
                case "uk": return "Чити";
                default: return "Cheats";
            }
        }

        /// <summary>
        /// A Turkish UI shows the native name; every other UI shows the English name. An unknown
        /// code falls back to "English (UK)".
        /// </summary>
        private static string GetLanguageName(string code, string uiCode)
        {
            foreach (LanguageOption option in CreateSupportedLanguages())
                if (string.Equals(option.Code, code, StringComparison.OrdinalIgnoreCase))
                    return string.Equals(uiCode, "tr", StringComparison.OrdinalIgnoreCase) ? option.NativeName : option.EnglishName;
            return "English (UK)";
        }

        private static List<LanguageOption> CreateLanguageOptions(string windowsCode, string uiCode)
        {
            List<LanguageOption> list = new List<LanguageOption>();
            // Pseudo-entry "windows" is placed first, labeled with entry 14 of the UI string table
            // followed by the detected language in parentheses. Its EnglishName is empty, so the
            // template's right column stays blank for it.
            list.Add(new LanguageOption { Code = "windows", IsWindowsDefault = true, NativeName = GetStrings(uiCode)[14] + " (" + GetLanguageName(windowsCode, uiCode) + ")", EnglishName = string.Empty });
            list.AddRange(CreateSupportedLanguages());
            return list;
        }

        private static List<LanguageOption> CreateSupportedLanguages()
        {
            // A new list is built on each call. Its order sets both the display order and the
            // search order used by DetectWindowsLanguage and GetLanguageName.
            return new List<LanguageOption>
            {
                new LanguageOption { Code = "en-GB", NativeName = "English (UK)", EnglishName = "English (UK)" },
                new LanguageOption { Code = "tr", NativeName = "Türkçe", EnglishName = "Turkish" },
                new LanguageOption { Code = "de", NativeName = "Deutsch", EnglishName = "German" },
                new LanguageOption { Code = "fr", NativeName = "Français", EnglishName = "French" },
                new LanguageOption { Code = "es", NativeName = "Español", EnglishName = "Spanish" },
                new LanguageOption { Code = "pl", NativeName = "Polski", EnglishName = "Polish" },
                new LanguageOption { Code = "sv", NativeName = "Svenska", EnglishName = "Swedish" },
                new LanguageOption { Code = "ar", NativeName = "العربية", EnglishName = "Arabic" },
                new LanguageOption { Code = "nl", NativeName = "Nederlands", EnglishName = "Dutch" },
                new LanguageOption { Code = "it", NativeName = "Italiano", EnglishName = "Italian" },
                new LanguageOption { Code = "pt", NativeName = "Português", EnglishName = "Portuguese" },
                new LanguageOption { Code = "da", NativeName = "Dansk", EnglishName = "Danish" },
                new LanguageOption { Code = "nb", NativeName = "Norsk bokmål", EnglishName = "Norwegian" },
                new LanguageOption { Code = "fi", NativeName = "Suomi", EnglishName = "Finnish" },
                new LanguageOption { Code = "cs", NativeName = "Čeština", EnglishName = "Czech" },
                new LanguageOption { Code = "ro", NativeName = "Română", EnglishName = "Romanian" },
                new LanguageOption { Code = "el", NativeName = "Ελληνικά", EnglishName = "Greek" },
                new LanguageOption { Code = "hu", NativeName = "Magyar", EnglishName = "Hungarian" },
                new LanguageOption { Code = "uk", NativeName = "Українська", EnglishName = "Ukrainian" }
            };
        }

        /// <summary>
        /// Builds one row per LanguageOption. The English name sits in a fixed 82-unit,
        /// right-aligned grey column on the right, and the native name fills the remaining width,
        /// ending in an ellipsis when too long.
        /// </summary>
        private static DataTemplate CreateLanguageItemTemplate()
        {
            DataTemplate template = new DataTemplate(typeof(LanguageOption));
            FrameworkElementFactory panel = new FrameworkElementFactory(typeof(DockPanel));
            panel.SetValue(DockPanel.LastChildFillProperty, true);
            FrameworkElementFactory english = new FrameworkElementFactory(typeof(TextBlock));
            english.SetBinding(TextBlock.TextProperty, new Binding("EnglishName"));
            english.SetValue(TextBlock.ForegroundProperty, new SolidColorBrush(Color.FromRgb(0x75, 0x72, 0x72)));
            english.SetValue(TextBlock.FontFamilyProperty, new FontFamily("Segoe UI"));
            english.SetValue(TextBlock.FontSizeProperty, 11.0);
            english.SetValue(TextBlock.TextAlignmentProperty, TextAlignment.Right);
            english.SetValue(TextBlock.WidthProperty, 82.0);
            english.SetValue(DockPanel.DockProperty, Dock.Right);
            // The English block must be appended before the native one. DockPanel docks children
            // in order, and LastChildFill makes the last child fill the remaining space.
            panel.AppendChild(english);
            FrameworkElementFactory native = new FrameworkElementFactory(typeof(TextBlock));
            native.SetBinding(TextBlock.TextProperty, new Binding("NativeName"));
            native.SetValue(TextBlock.ForegroundProperty, new SolidColorBrush(Color.FromRgb(0xE7, 0xE5, 0xE5)));
            native.SetValue(TextBlock.FontFamilyProperty, new FontFamily("Segoe UI"));
            native.SetValue(TextBlock.FontSizeProperty, 12.0);
            native.SetValue(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis);
            panel.AppendChild(native);
            template.VisualTree = panel;
            return template;
        }
    }
