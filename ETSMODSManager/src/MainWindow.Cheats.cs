using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

internal sealed partial class MainWindow : Window
{
    private Grid moneyContent;
    private Grid levelContent;
    private Grid godModeContent;

    /// <summary>
    /// A scan that finds more places than this is not written, since an amount held in that many
    /// places is too common to tell the real one apart.
    /// </summary>
    private const int MaxGameAmountMatches = 128;

    /// <summary>
    /// Money and level come from one builder and differ only in their texts. All three pages go
    /// into row 1, column 1 of root and start collapsed.
    /// </summary>
    private void BuildCheatPages(Grid root)
    {
        moneyContent = BuildGameAmountPage(root, false);
        levelContent = BuildGameAmountPage(root, true);
        BuildGodModePage(root);
    }

    /// <summary>
    /// The ETS2 user folder, which holds game.log.txt, profiles\ and steam_profiles\.
    /// </summary>
    private static string GetEts2DocumentsRoot()
    {
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Euro Truck Simulator 2");
    }

    private void BuildGodModePage(Grid root)
    {
        godModeContent = CreateContentPageGrid();
        StackPanel stack = new StackPanel();
        stack.Children.Add(MakePageText("Tanrımodu", 19, true, Color.FromRgb(236, 235, 235)));
        TextBlock subtitle = MakePageText("Hasar almama modunu etkin ETS2 profilinin mod listesine ekler veya listeden çıkarır. Bunun için oyun kapalı olmalı; profilin bir yedeği alınır.", 12, false, Color.FromRgb(142, 139, 139));
        subtitle.TextWrapping = TextWrapping.Wrap;
        subtitle.Margin = new Thickness(0, 5, 0, 0);
        stack.Children.Add(subtitle);
        stack.Children.Add(CreatePreferenceDivider(0, 24, 0, 0));

        TextBlock title = MakePageText("Hasar almama modu", 13, true, Color.FromRgb(224, 222, 222));
        TextBlock state = MakePageText("", 11, false, Color.FromRgb(142, 139, 139));
        state.TextWrapping = TextWrapping.Wrap;
        ToggleButton toggle = CreatePreferenceSwitch();
        Func<bool, string> describe = delegate(bool active)
        {
            bool tr = string.Equals(activeLanguageCode, "tr", StringComparison.OrdinalIgnoreCase);
            return active ? (tr ? "Etkin profilde açık" : "On in the active profile") : (tr ? "Etkin profilde kapalı" : "Off in the active profile");
        };
        // While the switch is set from the profile, or set back after a failure, its handlers must
        // not write the profile.
        bool loading = false;
        Action<bool> apply = delegate(bool enabled)
        {
            if (loading) return;
            try
            {
                ApplyNoDamageProfileChange(enabled);
                state.Text = describe(enabled);
            }
            catch (Exception ex)
            {
                // The game running, no profile found and an unreadable profile all arrive here
                // with a message the user can act on.
                bool tr = string.Equals(activeLanguageCode, "tr", StringComparison.OrdinalIgnoreCase);
                ShowInstallationToast(tr ? "Tanrımodu değiştirilemedi" : "God mode could not be changed", ex.Message);
                loading = true;
                toggle.IsChecked = !enabled;
                loading = false;
            }
        };
        toggle.Checked += delegate { apply(true); };
        toggle.Unchecked += delegate { apply(false); };
        stack.Children.Add(CreatePreferenceSwitchRow(title, state, toggle));
        stack.Children.Add(CreatePreferenceDivider(0, 0, 0, 0));

        // The profile is read each time the page becomes visible. A profile that can't be found or
        // read leaves the switch off and shows the reason under the title.
        godModeContent.IsVisibleChanged += delegate(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(bool)e.NewValue) return;
            bool active = false;
            try
            {
                active = IsNoDamageActive(FindActiveEts2ProfileFile());
                state.Text = describe(active);
            }
            catch (Exception ex)
            {
                state.Text = ex.Message;
            }
            loading = true;
            toggle.IsChecked = active;
            loading = false;
        };
        godModeContent.Children.Add(stack);
        Grid.SetRow(godModeContent, 1);
        Grid.SetColumn(godModeContent, 1);
        root.Children.Add(godModeContent);
    }

    /// <summary>
    /// Money works on the bank balance and level on the experience points; the page finds the
    /// amount the game shows in the running game's memory and writes the new amount there.
    /// </summary>
    private Grid BuildGameAmountPage(Grid root, bool level)
    {
        Grid page = CreateContentPageGrid();
        StackPanel stack = new StackPanel();
        stack.Children.Add(MakePageText(level ? "Seviye" : "Para", 19, true, Color.FromRgb(236, 235, 235)));
        TextBlock subtitle = MakePageText(level
            ? "Çalışan oyunda deneyim puanınızı değiştirin. Oyunda görünen puanı yazın, yeni puanı seçin ve uygulayın."
            : "Çalışan oyunda banka bakiyenizi değiştirin. Oyunda görünen bakiyeyi yazın, yeni bakiyeyi seçin ve uygulayın.", 12, false, Color.FromRgb(142, 139, 139));
        subtitle.TextWrapping = TextWrapping.Wrap;
        subtitle.Margin = new Thickness(0, 5, 0, 0);
        stack.Children.Add(subtitle);
        stack.Children.Add(CreatePreferenceDivider(0, 24, 0, 0));

        TextBox currentBox;
        Border currentField = CreateAmountField(out currentBox);
        stack.Children.Add(CreatePreferenceSwitchRow(
            MakePageText(level ? "Oyunda görünen deneyim puanı" : "Oyunda görünen bakiye", 13, true, Color.FromRgb(224, 222, 222)),
            MakePageText("Oyunda gösterildiği gibi yazın", 11, false, Color.FromRgb(142, 139, 139)),
            currentField));
        stack.Children.Add(CreatePreferenceDivider(0, 0, 0, 0));

        // The same track, progress bar and slider as the fine-tuning sliders.
        Slider slider;
        Action updateTrack;
        Grid sliderTrackHost = CreateFineSliderHost(0, 999999999, out slider, out updateTrack);
        sliderTrackHost.Width = 245;
        TextBox targetBox;
        Border targetField = CreateAmountField(out targetBox);
        targetField.Margin = new Thickness(12, 0, 0, 0);
        StackPanel targetControls = new StackPanel { Orientation = Orientation.Horizontal };
        targetControls.Children.Add(sliderTrackHost);
        targetControls.Children.Add(targetField);
        stack.Children.Add(CreatePreferenceSwitchRow(
            MakePageText(level ? "Yeni deneyim puanı" : "Yeni bakiye", 13, true, Color.FromRgb(224, 222, 222)),
            MakePageText("0 ile 999.999.999 arasında", 11, false, Color.FromRgb(142, 139, 139)),
            targetControls));
        stack.Children.Add(CreatePreferenceDivider(0, 0, 0, 0));

        // The slider and the box follow each other. syncing stops the echo, so a typed "1.234" is
        // not rewritten to "1234" while the user types.
        bool syncing = false;
        slider.ValueChanged += delegate
        {
            updateTrack();
            if (syncing) return;
            syncing = true;
            targetBox.Text = Math.Round(slider.Value).ToString("0", CultureInfo.InvariantCulture);
            syncing = false;
        };
        targetBox.TextChanged += delegate
        {
            long amount;
            if (syncing || !TryParseSliderAmount(targetBox.Text, out amount)) return;
            syncing = true;
            slider.Value = amount;
            syncing = false;
        };

        Button apply = CreatePageButton("Uygula", true);
        apply.HorizontalAlignment = HorizontalAlignment.Right;
        apply.Margin = new Thickness(0, 18, 0, 0);
        apply.Click += delegate
        {
            bool tr = string.Equals(activeLanguageCode, "tr", StringComparison.OrdinalIgnoreCase);
            long current;
            long target;
            if (!TryParseSliderAmount(currentBox.Text, out current) || !TryParseSliderAmount(targetBox.Text, out target))
            {
                ShowInstallationToast(tr ? "Miktar okunamadı" : "Amount not readable",
                    tr ? "Oyunda görünen miktarı ve yeni miktarı rakamlarla yazın." : "Type the amount the game shows and the new amount in digits.");
                return;
            }
            // The scan reads the game's whole memory, so it runs on a worker thread and the button
            // stays disabled until the result is back on the UI thread.
            apply.IsEnabled = false;
            Task.Run(delegate
            {
                int changed;
                MoneyScanResult result = ChangeGameAmount(current, target, out changed);
                Dispatcher.BeginInvoke(new Action(delegate
                {
                    apply.IsEnabled = true;
                    if (!result.GameFound)
                        ShowInstallationToast(tr ? "Oyun çalışmıyor" : "No game running",
                            tr ? "Euro Truck Simulator 2 veya American Truck Simulator açıkken tekrar deneyin." : "Try again while Euro Truck Simulator 2 or American Truck Simulator is running.");
                    else if (result.OpenError != 0)
                        ShowInstallationToast(tr ? "Oyuna erişilemedi" : "Could not open the game",
                            new Win32Exception(result.OpenError).Message + " (" + result.OpenError.ToString(CultureInfo.InvariantCulture) + ")");
                    else if (result.Matches.Count == 0)
                        ShowInstallationToast(tr ? "Miktar bulunamadı" : "Amount not found",
                            tr ? "Oyunda görünen miktar oyunun belleğinde yok. Oyundaki değerle aynı yazdığınızdan emin olun." : "The amount the game shows is not in its memory. Check that it matches the game.");
                    else if (result.Truncated)
                        ShowInstallationToast(tr ? "Çok fazla yer bulundu" : "Too many places found",
                            tr ? "Bu miktar bellekte çok fazla yerde var. Miktarı oyunda değiştirip tekrar deneyin." : "This amount is in too many places. Change the amount in the game and try again.");
                    else
                        ShowInstallationToast(tr ? "Miktar değiştirildi" : "Amount changed",
                            changed.ToString(CultureInfo.InvariantCulture) + (tr ? " yer değiştirildi." : " places changed."));
                }));
            });
        };
        stack.Children.Add(apply);

        page.Children.Add(stack);
        Grid.SetRow(page, 1);
        Grid.SetColumn(page, 1);
        root.Children.Add(page);
        return page;
    }

    /// <summary>
    /// A dark box in the look of CreateSearchField, without the icon and the placeholder.
    /// </summary>
    private static Border CreateAmountField(out TextBox input)
    {
        input = new TextBox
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
        return new Border
        {
            Width = 150,
            Height = 36,
            Background = new SolidColorBrush(Color.FromRgb(25, 24, 25)),
            BorderBrush = new SolidColorBrush(Color.FromRgb(53, 50, 53)),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(10, 0, 10, 0),
            Child = input
        };
    }

    /// <summary>
    /// Finds the running ETS2, or else ATS, and every place in its memory that holds current. When
    /// the places are not too many, target is written into each one in that place's width and
    /// kind; changed counts the writes that went through.
    /// </summary>
    private static MoneyScanResult ChangeGameAmount(long current, long target, out int changed)
    {
        changed = 0;
        MoneyScanResult result = new MoneyScanResult();
        Process[] processes = Process.GetProcessesByName("eurotrucks2");
        if (processes.Length == 0) processes = Process.GetProcessesByName("amtrucks");
        result.GameFound = processes.Length > 0;
        int processId = result.GameFound ? processes[0].Id : 0;
        foreach (Process process in processes) process.Dispose();
        if (!result.GameFound) return result;
        // PROCESS_VM_OPERATION | PROCESS_VM_READ | PROCESS_VM_WRITE | PROCESS_QUERY_INFORMATION:
        // VirtualQueryEx needs the query right, WriteProcessMemory the operation and write rights.
        IntPtr handle = OpenProcess(0x0008 | 0x0010 | 0x0020 | 0x0400, false, processId);
        if (handle == IntPtr.Zero)
        {
            result.OpenError = Marshal.GetLastWin32Error();
            return result;
        }
        try
        {
            FindGameAmount(handle, processId, current, result);
            if (result.Truncated) return result;
            foreach (MoneyMemoryCandidate match in result.Matches)
            {
                byte[] bytes = match.Width == 8
                    ? (match.FloatingPoint ? BitConverter.GetBytes((double)target) : BitConverter.GetBytes(target))
                    : (match.FloatingPoint ? BitConverter.GetBytes((float)target) : BitConverter.GetBytes((int)target));
                IntPtr written;
                if (WriteProcessMemory(handle, match.Address, bytes, new IntPtr(bytes.Length), out written)) changed++;
            }
        }
        finally
        {
            CloseHandle(handle);
        }
        return result;
    }

    /// <summary>
    /// Walks the committed, writable regions that are not guard pages and reads them in 1 MiB
    /// chunks. Region starts are page aligned and chunks are whole MiB, so a place aligned to its
    /// 4- or 8-byte width never straddles two chunks. At an 8-aligned place the 8-byte kinds are
    /// tried first: an amount held as a long also reads as an int there, and writing the long
    /// covers both. Reaching MaxGameAmountMatches stops the walk and marks the result truncated.
    /// </summary>
    private static void FindGameAmount(IntPtr handle, int processId, long amount, MoneyScanResult result)
    {
        byte[] buffer = new byte[1024 * 1024];
        IntPtr infoSize = new IntPtr(Marshal.SizeOf(typeof(MemoryBasicInformation)));
        MemoryBasicInformation region;
        long address = 0;
        while (VirtualQueryEx(handle, new IntPtr(address), out region, infoSize) != IntPtr.Zero)
        {
            long start = region.BaseAddress.ToInt64();
            long size = region.RegionSize.ToInt64();
            address = start + size;
            // MEM_COMMIT; PAGE_READWRITE, PAGE_WRITECOPY, PAGE_EXECUTE_READWRITE or
            // PAGE_EXECUTE_WRITECOPY; not PAGE_GUARD.
            if (region.State != 0x1000 || (region.Protect & 0xCC) == 0 || (region.Protect & 0x100) != 0) continue;
            for (long offset = 0; offset < size; offset += buffer.Length)
            {
                IntPtr read;
                if (!ReadProcessMemory(handle, new IntPtr(start + offset), buffer, new IntPtr(Math.Min(buffer.Length, size - offset)), out read)) continue;
                int length = (int)read.ToInt64();
                for (int i = 0; i + 4 <= length; i += 4)
                {
                    int width = 0;
                    bool floating = false;
                    if (i % 8 == 0 && i + 8 <= length && BitConverter.ToInt64(buffer, i) == amount) width = 8;
                    else if (i % 8 == 0 && i + 8 <= length && BitConverter.ToDouble(buffer, i) == amount) { width = 8; floating = true; }
                    else if (BitConverter.ToInt32(buffer, i) == amount) width = 4;
                    else if (BitConverter.ToSingle(buffer, i) == amount) { width = 4; floating = true; }
                    if (width == 0) continue;
                    if (result.Matches.Count == MaxGameAmountMatches)
                    {
                        result.Truncated = true;
                        return;
                    }
                    result.Matches.Add(new MoneyMemoryCandidate { ProcessId = processId, Address = new IntPtr(start + offset + i), Width = width, FloatingPoint = floating });
                }
            }
        }
    }
}
