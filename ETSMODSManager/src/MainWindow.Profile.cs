/*
 * Finds the active game profile's profile.sii, reads it whether it is plain or encrypted, and
 * rewrites its active_mods list to add or drop the .package_name entry. FindActiveEts2ProfileFile
 * takes the last profile named in game.log.txt, hex-encodes it with ToProfileFolderId and probes
 * local and Steam cloud folders. IsNoDamageActive and ApplyNoDamageProfileChange both read the
 * profile through ReadProfileSii. ApplyNoDamageProfileChange backs the file up before swapping in
 * a rewritten temp copy. TryParseSliderAmount and EnableTrackJumpAndDrag are slider helpers that
 * do not touch the profile code.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;

internal sealed partial class MainWindow : Window
{
    /// <summary>
    /// Returns the first candidate path that exists. It throws InvalidOperationException when the
    /// log names no profile or no candidate exists, so callers never receive null.
    /// </summary>
    private static string FindActiveEts2ProfileFile()
    {
        string root = GetEts2DocumentsRoot();

        string profileName = "";
        string gameLog = Path.Combine(root, "game.log.txt");
        if (File.Exists(gameLog))
        {
            string text = File.ReadAllText(gameLog, Encoding.UTF8);
            // The last "Set profile finished" entry in the log decides the profile, so a switch
            // to another profile during the session is followed.
            MatchCollection matches = Regex.Matches(text, "Set profile finished:\\s*'([^']+)'", RegexOptions.IgnoreCase);
            if (matches.Count > 0) profileName = matches[matches.Count - 1].Groups[1].Value;
        }
        if (string.IsNullOrWhiteSpace(profileName))
            throw new InvalidOperationException("Etkin ETS2 profili game.log.txt içinden belirlenemedi. Oyunu bir kez açıp profilinize girdikten sonra tekrar deneyin.");
        // Profile folders are named by the hex form of the profile name, so the name from the log
        // is encoded the same way before any path is built.
        string profileId = ToProfileFolderId(profileName);
        List<string> candidates = new List<string>();
        candidates.Add(Path.Combine(root, "profiles", profileId, "profile.sii"));
        candidates.Add(Path.Combine(root, "steam_profiles", profileId, "profile.sii"));

        // Steam roots are probed in list order: a fixed D: path, the two Program Files folders,
        // then the registry InstallPath. A duplicate root only repeats candidates, and the first
        // existing file still wins.
        List<string> steamRoots = new List<string>();
        steamRoots.Add(@"D:\Steam");
        steamRoots.Add(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Steam"));
        steamRoots.Add(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Steam"));
        // Registry errors are swallowed, so a missing or unreadable key only drops that one root.
        try
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Valve\Steam"))
            {
                string installPath = key == null ? null : Convert.ToString(key.GetValue("InstallPath"));
                if (!string.IsNullOrWhiteSpace(installPath)) steamRoots.Add(installPath);
            }
        }
        catch { }
        foreach (string steamRoot in steamRoots)
        {
            string userdata = Path.Combine(steamRoot, "userdata");
            if (!Directory.Exists(userdata)) continue;
            try
            {
                // Each account folder under userdata adds one cloud-synced candidate. An
                // unreadable userdata folder is skipped by the empty catch.
                foreach (string account in Directory.GetDirectories(userdata))
                    candidates.Add(Path.Combine(account, "227300", "remote", "profiles", profileId, "profile.sii"));
            }
            catch { }
        }

        // Candidates are checked in insertion order, so a profiles copy wins over steam_profiles,
        // which wins over any userdata copy.
        foreach (string candidate in candidates)
            if (File.Exists(candidate)) return candidate;
        throw new InvalidOperationException("Etkin ETS2 profil dosyası bulunamadı: " + profileName + " (" + profileId + "). Steam Cloud eşitlemesi veya oyunun profil yolu kontrol edilmeli.");
    }

    /// <summary>
    /// Produces upper-case hex of the UTF-8 bytes, two digits per byte. For example, "Ab" gives
    /// bytes 0x41 and 0x62, so the result is "4162". An empty name gives an empty string.
    /// </summary>
    private static string ToProfileFolderId(string profileName)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(profileName);
        StringBuilder hex = new StringBuilder(bytes.Length * 2);
        foreach (byte value in bytes) hex.Append(value.ToString("X2", CultureInfo.InvariantCulture));
        return hex.ToString();
    }

    private static bool IsNoDamageActive(string profileFile)
    {
        // A blank path or missing file reports inactive instead of throwing. Content that
        // ReadProfileSii cannot recognise still throws.
        if (string.IsNullOrWhiteSpace(profileFile) || !File.Exists(profileFile)) return false;
        string text = ReadProfileSii(profileFile);
        foreach (Match match in Regex.Matches(text, "(?m)^\\s*active_mods\\[\\d+\\]\\s*:\\s*\"([^\"]+)\""))
        {
            // Only the part before the first '|' is compared, case-insensitively. Split yields at
            // least one part, so parts[0] exists even with no '|'.
            string[] parts = match.Groups[1].Value.Split('|');
            if (string.Equals(parts[0], ".package_name", StringComparison.OrdinalIgnoreCase)) return true;
        }
        return false;
    }

    private static void ApplyNoDamageProfileChange(bool enabled)
    {
        // The profile is located before the process check, so a missing profile is reported even
        // while the game runs.
        string profileFile = FindActiveEts2ProfileFile();
        if (IsGameProcessRunning("eurotrucks2")) throw new InvalidOperationException("Profil değişikliği için ETS2 kapalı olmalı.");
        string text = ReadProfileSii(profileFile);
        List<string> entries = new List<string>();
        // The count header line, such as "active_mods: 3", anchors the rewrite. Without it the
        // method throws before any file is touched.
        Match section = Regex.Match(text, "(?m)^(\\s*active_mods\\s*:\\s*)(\\d+)(\\s*)$");
        if (!section.Success) throw new InvalidDataException("Profilde active_mods listesi bulunamadı; dosya değiştirilmedi.");
        MatchCollection existing = Regex.Matches(text, "(?m)^\\s*active_mods\\[\\d+\\]\\s*:\\s*\"([^\"]+)\"\\s*$");
        foreach (Match match in existing)
        {
            string[] parts = match.Groups[1].Value.Split('|');
            // Every existing .package_name entry is dropped. Enabling twice therefore leaves
            // exactly one entry, and disabling removes all of them.
            if (string.Equals(parts[0], ".package_name", StringComparison.OrdinalIgnoreCase)) continue;
            entries.Add(match.Groups[1].Value);
        }
        if (enabled) entries.Add(".package_name|NO DAMAGE MOD - ETS2 (Truck + Trailer + Cargo)");

        StringBuilder replacement = new StringBuilder();
        // The header keeps its original prefix but gets the new count, and entries are renumbered
        // from 0. For example, two kept entries plus the added one give "active_mods: 3" with
        // indices 0 to 2.
        replacement.Append(section.Groups[1].Value).Append(entries.Count.ToString(CultureInfo.InvariantCulture)).Append(section.Groups[3].Value).Append("\r\n");
        for (int i = 0; i < entries.Count; i++)
            replacement.Append("active_mods[").Append(i.ToString(CultureInfo.InvariantCulture)).Append("]: \"").Append(entries[i].Replace("\"", "")).Append("\"\r\n");
        int start = section.Index;
        // The replaced span runs from the header through the line breaks after it and every
        // following consecutive active_mods[n] line. The scan stops at the first other line, so
        // the rest of the file is kept verbatim.
        int end = section.Index + section.Length;
        while (end < text.Length && (text[end] == '\r' || text[end] == '\n')) end++;
        while (end < text.Length)
        {
            int nextEnd = text.IndexOf('\n', end);
            if (nextEnd < 0) nextEnd = text.Length;
            string line = text.Substring(end, nextEnd - end).TrimEnd('\r');
            if (!Regex.IsMatch(line, "^\\s*active_mods\\[\\d+\\]\\s*:")) break;
            end = nextEnd < text.Length ? nextEnd + 1 : nextEnd;
        }
        string updated = text.Substring(0, start) + replacement.ToString() + text.Substring(end);
        // Each run backs up into a new folder under local application data, named by UTC time to
        // the millisecond. File.Copy with overwrite false throws rather than overwrite an existing
        // backup.
        string backupDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MIVORIA Manager", "profile-backup", DateTime.UtcNow.ToString("yyyyMMdd-HHmmss-fff", CultureInfo.InvariantCulture));
        Directory.CreateDirectory(backupDirectory);
        File.Copy(profileFile, Path.Combine(backupDirectory, "profile.sii.original"), false);
        string temporary = profileFile + ".mivoria.tmp";
        // The result is written as UTF-8 text without a BOM to a temp file beside the profile,
        // even when the source was the encrypted form.
        File.WriteAllText(temporary, updated, new UTF8Encoding(false));
        // File.Replace swaps the temp file in over the profile. If the swap fails, the finally
        // block deletes any leftover temp file and ignores errors from that deletion.
        try { File.Replace(temporary, profileFile, null); }
        finally { try { if (File.Exists(temporary)) File.Delete(temporary); } catch { } }
    }

    /// <summary>
    /// Returns the profile as SII text. A file that does not start with the ASCII bytes ScsC is
    /// read as UTF-8 and must contain SiiNunit. Any other file is decrypted and inflated.
    /// </summary>
    private static string ReadProfileSii(string path)
    {
        byte[] bytes = File.ReadAllBytes(path);
        const int header = 56;
        if (bytes.Length < 4 || Encoding.ASCII.GetString(bytes, 0, 4) != "ScsC")
        {
            string textFile = Encoding.UTF8.GetString(bytes);
            if (textFile.IndexOf("SiiNunit", StringComparison.Ordinal) < 0) throw new InvalidDataException("ETS2 profil dosyası tanınan SII biçiminde değil.");
            return textFile;
        }
        // The encrypted layout is a 56-byte header followed by non-empty AES-CBC ciphertext made
        // of whole 16-byte blocks. For example, a 1080-byte file leaves 1024 bytes, which is 64
        // blocks.
        if (bytes.Length <= header || (bytes.Length - header) % 16 != 0) throw new InvalidDataException("Şifreli ETS2 profil dosyası bozuk görünüyor.");
        byte[] key = Encoding.ASCII.GetBytes("SII_DECRYPTION_KEY_PLACEHOLDER!!");
        byte[] iv = new byte[16];
        // The IV is the 16 header bytes at offsets 36 to 51.
        Buffer.BlockCopy(bytes, 36, iv, 0, iv.Length);
        byte[] encrypted = new byte[bytes.Length - header];
        Buffer.BlockCopy(bytes, header, encrypted, 0, encrypted.Length);
        byte[] compressed;
        using (Aes aes = Aes.Create())
        {
            // aes.Key must be 32 bytes to match the 256-bit key size. TransformFinalBlock strips
            // the PKCS7 padding and throws CryptographicException when the padding is invalid.
            aes.KeySize = 256; aes.BlockSize = 128; aes.Mode = CipherMode.CBC; aes.Padding = PaddingMode.PKCS7; aes.Key = key; aes.IV = iv;
            using (ICryptoTransform decryptor = aes.CreateDecryptor()) compressed = decryptor.TransformFinalBlock(encrypted, 0, encrypted.Length);
        }
        // The decrypted data is zlib-wrapped. Skipping the 2-byte header and the 4-byte trailing
        // checksum leaves raw deflate data for DeflateStream, and that checksum is not verified.
        using (MemoryStream input = new MemoryStream(compressed, 2, compressed.Length - 6))
        using (DeflateStream inflater = new DeflateStream(input, CompressionMode.Decompress))
        using (MemoryStream output = new MemoryStream())
        {
            inflater.CopyTo(output);
            string text = Encoding.UTF8.GetString(output.ToArray());
            // This check rejects output that inflated but is not SII text. Nothing has been
            // written to disk at this point.
            if (text.IndexOf("SiiNunit", StringComparison.Ordinal) < 0) throw new InvalidDataException("Profil SII çözülemedi; orijinal dosyanız korunmuştur.");
            return text;
        }
    }

    /// <summary>
    /// Keeps only digit characters, so "1.250.000 TL" parses as 1250000. Null or digit-free text
    /// returns false with amount 0. char.IsDigit also accepts non-ASCII digits, which long.TryParse
    /// then rejects.
    /// </summary>
    private static bool TryParseSliderAmount(string text, out long amount)
    {
        amount = 0;
        StringBuilder digits = new StringBuilder();
        foreach (char c in text ?? string.Empty) if (char.IsDigit(c)) digits.Append(c);
        // More than 19 digits, or any value above long.MaxValue, fails TryParse and returns false
        // instead of being clamped.
        if (digits.Length == 0 || !long.TryParse(digits.ToString(), NumberStyles.None, CultureInfo.InvariantCulture, out amount)) return false;
        // Parsed values are capped at 999999999. The lower bound of 0 never applies, because no
        // sign is kept.
        amount = Math.Max(0, Math.Min(999999999, amount));
        return true;
    }

    /// <summary>
    /// Lets a press anywhere on trackHost move the slider to that point and keep dragging while the
    /// button is held. The four handlers share the dragging flag through the closure.
    /// </summary>
    private static void EnableTrackJumpAndDrag(Slider slider, FrameworkElement trackHost)
    {
        bool dragging = false;
        Action<MouseEventArgs> moveToPointer = delegate(MouseEventArgs e)
        {
            // The usable track is inset 9 pixels on each side. With ActualWidth 218 it runs from 9
            // to 209, so X 109 gives 0.5 and sets 50 on a 0–100 slider. Max(1, ...) keeps the
            // divisor positive on a narrow host.
            double left = 9;
            double right = 9 + Math.Max(1, trackHost.ActualWidth - 18);
            double percent = (e.GetPosition(trackHost).X - left) / (right - left);
            if (percent < 0) percent = 0; else if (percent > 1) percent = 1;
            if (slider.IsDirectionReversed) percent = 1 - percent;
            slider.Value = slider.Minimum + (slider.Maximum - slider.Minimum) * percent;
        };
        trackHost.PreviewMouseLeftButtonDown += delegate(object sender, MouseButtonEventArgs e)
        {
            // If the thumb was pressed, native Thumb+slider behaviour is
            // already running and must not be replaced.
            if (IsFineSliderThumbSource(e.OriginalSource as DependencyObject))
            {
                return;
            }
            dragging = true;
            moveToPointer(e);
            // Capture keeps MouseMove and button-up events arriving after the pointer leaves the
            // host. Handled stops the Slider's own press handling.
            trackHost.CaptureMouse();
            e.Handled = true;
        };
        trackHost.MouseMove += delegate(object sender, MouseEventArgs e)
        {
            if (dragging && e.LeftButton == MouseButtonState.Pressed) moveToPointer(e);
        };
        trackHost.PreviewMouseLeftButtonUp += delegate(object sender, MouseButtonEventArgs e)
        {
            if (!dragging) return;
            // The release position is applied once more before the drag ends.
            moveToPointer(e);
            dragging = false;
            trackHost.ReleaseMouseCapture();
            e.Handled = true;
        };
        // Losing capture for any reason ends the drag, so later moves do nothing until the next
        // press.
        trackHost.LostMouseCapture += delegate { dragging = false; };
    }
}
