/*
 * Runs a three-page uninstall wizard: page 0 is the welcome page, page 1 shows removal progress
 * and page 2 reports completion. The current page is held in page, and every page change goes
 * through ShowPage. The constructor builds the panels, the buttons and a four-row removal list
 * once, and page 1 reuses the status label, the progress bar and the list. Next on page 0 calls
 * StartRemoval. It either relaunches this executable elevated with a cleanup command line and
 * waits for it, or calls UninstallerProgram.Cleanup in-process with a callback that updates the
 * progress display. A failure returns to page 0, and success moves to page 2, where Next closes
 * the form.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

internal sealed class UninstallWizard : Form
{
    readonly Panel right;
    readonly BrandPanel brand;
    readonly Panel header;
    readonly Panel body;
    readonly Panel footer;
    readonly Label title;
    readonly Label subtitle;
    readonly Label status;
    readonly ProgressBar progress;
    readonly ListView removalItems;
    readonly Button back;
    readonly Button next;
    readonly Button cancel;
    /// <summary>
    /// Current page: 0 is welcome, 1 is removal and 2 is finished. The button handlers check it so
    /// that each button acts only on the page it is meant for.
    /// </summary>
    int page;
    /// <summary>
    /// Set once from the install folder at construction. It chooses between the elevated
    /// child-process cleanup and the in-process cleanup.
    /// </summary>
    bool allUsers;
    string folder;

    internal UninstallWizard()
    {
        // Trimming the trailing separator turns C:\Apps\Tool\ into C:\Apps\Tool, the form passed
        // to IsAllUsers and put on the cleanup command line.
        folder = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
        allUsers = UninstallerProgram.IsAllUsers(folder);

        Text = "MIVORIA Manager Kaldırma";
        ClientSize = new Size(790, 540);
        // Equal minimum and maximum sizes, together with the fixed dialog border, keep the window
        // at 790x540, so the absolute positions used below stay correct.
        MinimumSize = new Size(790, 540);
        MaximumSize = new Size(790, 540);
        StartPosition = FormStartPosition.CenterScreen;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        BackColor = Color.FromArgb(28, 25, 33);
        Font = new Font("Segoe UI", 9.0F);
        Icon = ReadIcon();

        // Starts at x=218 and is 572 wide, so it fills the rest of the 790-wide client and leaves
        // the left 218 pixels uncovered.
        right = new Panel { Location = new Point(218, 0), Size = new Size(572, 540), BackColor = Color.FromArgb(32, 29, 38) };
        header = new Panel { Dock = DockStyle.Top, Height = 102, BackColor = Color.FromArgb(32, 29, 38), Padding = new Padding(22, 14, 22, 10) };
        title = new Label { Location = new Point(22, 18), Size = new Size(425, 30), Font = new Font("Segoe UI", 15F, FontStyle.Bold), ForeColor = Color.FromArgb(42, 28, 57) };
        subtitle = new Label { Location = new Point(24, 55), Size = new Size(440, 34), ForeColor = Color.FromArgb(100, 87, 111) };
        var logo = new PictureBox { Location = new Point(493, 20), Size = new Size(58, 58), SizeMode = PictureBoxSizeMode.Zoom, Image = ReadLogo() };
        header.Controls.Add(title);
        header.Controls.Add(subtitle);
        header.Controls.Add(logo);

        body = new Panel { Dock = DockStyle.Fill, BackColor = Color.FromArgb(32, 29, 38), Padding = new Padding(28, 18, 28, 12) };
        // The status label and the progress bar are created once but are only placed in body when
        // ShowPage shows page 1, which also moves them.
        status = new Label { Location = new Point(20, 43), Size = new Size(510, 25), Text = "Uygulama kaldırılıyor..." };
        progress = new ProgressBar { Location = new Point(20, 80), Size = new Size(510, 18), Style = ProgressBarStyle.Continuous, Value = 15 };
        removalItems = new ListView
        {
            View = View.Details, FullRowSelect = true, HeaderStyle = ColumnHeaderStyle.Nonclickable,
            Location = new Point(25, 145), Size = new Size(500, 180), Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right
        };
        removalItems.Columns.Add("Kaldırma öğesi", 170);
        removalItems.Columns.Add("Konum / durum", 308);
        // StartRemoval's step callback updates rows 0 to 2 by index. Row 3 changes only once
        // progress reaches 88, because the folder itself is removed after the wizard closes.
        removalItems.Items.Add(new ListViewItem(new[] { "Masaüstü / Başlat kısayolları", "Bekliyor" }));
        removalItems.Items.Add(new ListViewItem(new[] { "Uygulama dosyaları", "Bekliyor" }));
        removalItems.Items.Add(new ListViewItem(new[] { "Windows kaldırma kayıtları", "Bekliyor" }));
        removalItems.Items.Add(new ListViewItem(new[] { "Kurulum klasörü", "Sihirbaz kapatılınca silinecek" }));

        footer = new Panel { Dock = DockStyle.Bottom, Height = 100, BackColor = Color.FromArgb(32, 29, 38), Padding = new Padding(18, 10, 18, 10) };
        back = MakeButton("< Geri", false);
        next = MakeButton("İleri >", true);
        cancel = MakeButton("Vazgeç", false);
        // Back acts only on page 1, but ShowPage always disables it, so the button can be seen and
        // never clicked.
        back.Click += delegate { if (page == 1) { ShowPage(0); } };
        // Cancel closes the form only from the welcome page and ignores clicks during and after
        // removal.
        cancel.Click += delegate { if (page == 0) { Close(); } };
        next.Click += NextClicked;
        footer.Controls.Add(back);
        footer.Controls.Add(next);
        footer.Controls.Add(cancel);
        // On each resize the buttons are placed from the right edge leftward. With 84-wide buttons
        // and a client width W, cancel sits at W-98, next at W-192 and back at W-286.
        footer.Resize += delegate
        {
            cancel.Location = new Point(footer.ClientSize.Width - cancel.Width - 14, 34);
            next.Location = new Point(cancel.Left - next.Width - 10, 34);
            back.Location = new Point(next.Left - back.Width - 10, 34);
        };

        // The fill-docked body is added before the top and bottom panels. Under WinForms docking
        // order, header and footer then claim their edges and body fills the space between them.
        right.Controls.Add(body);
        right.Controls.Add(footer);
        right.Controls.Add(header);
        // ReadLogo is called a second time, so the header picture and the brand panel each get
        // their own Bitmap.
        brand = new BrandPanel(ReadLogo());
        Controls.Add(right);
        Controls.Add(brand);
        // Showing page 0 also applies WizardTheme to everything built above.
        ShowPage(0);
    }

    Button MakeButton(string text, bool primary)
    {
        // primary only picks the accent background colour for the main action button.
        return new Button
        {
            Text = text, Size = new Size(84, 32), FlatStyle = FlatStyle.Standard, UseVisualStyleBackColor = false,
            BackColor = primary ? Color.FromArgb(91, 44, 128) : Color.FromArgb(57, 50, 66), ForeColor = Color.FromArgb(247, 243, 251), Cursor = Cursors.Hand
        };
    }

    Icon ReadIcon()
    {
        // Uses the system application icon when the embedded resource is missing.
        using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("ProductIcon.ico"))
            return stream == null ? SystemIcons.Application : new Icon(stream);
    }

    Image ReadLogo()
    {
        // The bitmap read from the stream is copied before the stream is disposed, because a GDI+
        // Bitmap loaded from a stream needs that stream for as long as it lives, and the copy does
        // not.
        var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("ProductLogo.png");
        if (stream == null) { return SystemIcons.Application.ToBitmap(); }
        using (stream)
        using (var bitmap = new Bitmap(stream))
            return new Bitmap(bitmap);
    }

    void NextClicked(object sender, EventArgs e)
    {
        // On page 1 this does nothing, and ShowPage disables the button there.
        if (page == 0) { StartRemoval(); }
        else if (page == 2) { Close(); }
    }

    void StartRemoval()
    {
        try
        {
            // A running process with the product's executable name blocks removal. The handles are
            // disposed, a message is shown and the wizard stays on page 0.
            var running = Process.GetProcessesByName("MIVORIA Manager");
            if (running.Length > 0)
            {
                foreach (var process in running) { process.Dispose(); }
                MessageBox.Show("Kaldırmaya devam etmeden önce MIVORIA Manager'ı kapat.", "MIVORIA Manager", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            ShowPage(1);
            progress.Value = 5;
            status.Text = "Kaldırma hazırlanıyor...";
            // All the work runs on the UI thread, so DoEvents lets the new page paint before the
            // blocking steps begin.
            Application.DoEvents();
            // Step callback: value is a progress percentage clamped to the bar's range. Rows
            // before the active row read done, the active row shows the item and later rows read
            // pending. For example, value 50 marks row 0 done, shows the item on row 1 and leaves
            // row 2 pending. The Sleep keeps each step visible for 120 ms.
            Action<int, string> showStep = delegate(int value, string item)
            {
                progress.Value = Math.Max(progress.Minimum, Math.Min(progress.Maximum, value));
                status.Text = "İşleniyor: " + item;
                // The thresholds split the range into three parts: below 35 is row 0, from 35 to
                // 71 is row 1, and 72 and above is row 2.
                int active = value < 35 ? 0 : value < 72 ? 1 : 2;
                for (int row = 0; row < 3; row++)
                {
                    removalItems.Items[row].SubItems[1].Text = row < active ? "Tamamlandı" : row == active ? item : "Bekliyor";
                    removalItems.Items[row].ForeColor = Color.FromArgb(190, 177, 203);
                }
                if (value >= 88) { removalItems.Items[3].SubItems[1].Text = item; removalItems.Items[3].ForeColor = Color.FromArgb(190, 177, 203); }
                Application.DoEvents();
                System.Threading.Thread.Sleep(120);
            };
            if (allUsers)
            {
                var startInfo = new ProcessStartInfo(Application.ExecutablePath);
                // The arguments are --cleanup, the folder in quotes with any embedded quotes
                // removed so the quoting stays intact, the word all, and this process's id.
                startInfo.Arguments = "--cleanup \"" + folder.Replace("\"", String.Empty) + "\" all " + Process.GetCurrentProcess().Id;
                // The runas verb with shell execute asks for elevation. If the prompt is declined,
                // Process.Start throws and the catch below handles it.
                startInfo.Verb = "runas";
                startInfo.UseShellExecute = true;
                using (var process = Process.Start(startInfo))
                {
                    // Blocks the UI thread until the elevated process ends, and a nonzero exit
                    // code becomes an exception. No step callbacks arrive on this path, so rows 0
                    // to 2 are marked done afterward.
                    process.WaitForExit();
                    if (process.ExitCode != 0) { throw new InvalidOperationException("Kaldırma işlemi tamamlanamadı."); }
                }
                for (int row = 0; row < 3; row++) { removalItems.Items[row].SubItems[1].Text = "Tamamlandı"; removalItems.Items[row].ForeColor = Color.FromArgb(190, 177, 203); }
                removalItems.Items[3].ForeColor = Color.FromArgb(190, 177, 203);
            }
            else
            {
                // false selects the per-user cleanup, and the callback drives the progress
                // display.
                UninstallerProgram.Cleanup(folder, false, Process.GetCurrentProcess().Id, showStep);
            }
            progress.Value = 100;
            // Row 3 keeps its text, since the folder is removed only after the wizard closes.
            status.Text = "Kısayollar ve kayıtlar temizlendi. Kurulum klasörü Bitir'den sonra silinecek.";
            Application.DoEvents();
            ShowPage(2);
        }
        catch (Exception error)
        {
            // Any failure, including a declined elevation prompt, is shown to the user and returns
            // to page 0 so that removal can be tried again.
            MessageBox.Show("Kaldırma tamamlanamadı.\r\n\r\n" + error.Message, "MIVORIA Manager", MessageBoxButtons.OK, MessageBoxIcon.Error);
            ShowPage(0);
        }
    }

    /// <summary>
    /// Rebuilds body for the given page. It sets which buttons are visible and enabled, then adds
    /// that page's controls. The brand panel receives 0, 1 or 3 for pages 0, 1 and 2.
    /// </summary>
    void ShowPage(int value)
    {
        page = value;
        // Clear takes controls out of body without disposing them, so the reused status label,
        // progress bar and list can be added back on page 1.
        body.Controls.Clear();
        brand.SetActive(value == 2 ? 3 : value == 0 ? 0 : 1);
        back.Visible = value == 1;
        next.Visible = true;
        cancel.Visible = value <= 1;
        back.Enabled = false;
        // Next is disabled only on page 1, where its handler has no action.
        next.Enabled = value != 1;
        cancel.Enabled = value == 0;
        if (value == 0)
        {
            title.Text = "MIVORIA Manager kaldırma sihirbazına hoş geldin";
            subtitle.Text = "Bu sihirbaz programı bilgisayarından kaldırmana yardımcı olacak.";
            body.Controls.Add(new Label { Text = "MIVORIA Manager", Location = new Point(25, 28), Size = new Size(480, 30), Font = new Font("Segoe UI", 14F, FontStyle.Bold), ForeColor = Color.FromArgb(48, 35, 61) });
            body.Controls.Add(new Label { Text = "Bu sihirbaz uygulama dosyalarını, oluşturulan kısayolları ve kaldırma kaydını silecek. Son adımda kurulum klasörü de kaldırılacak.", Location = new Point(25, 69), Size = new Size(485, 66), Font = new Font("Segoe UI", 10F), ForeColor = Color.FromArgb(102, 90, 112) });
            var note = new RoundedPanel { Location = new Point(22, 165), Size = new Size(505, 79), BackColor = Color.FromArgb(247, 243, 251), BorderColor = Color.FromArgb(239, 229, 247) };
            note.Controls.Add(new Label { Text = "DEVAM ETMEDEN ÖNCE", Location = new Point(15, 12), AutoSize = true, Font = new Font("Segoe UI", 8F, FontStyle.Bold), ForeColor = Color.FromArgb(119, 43, 177) });
            note.Controls.Add(new Label { Text = "MIVORIA Manager açıksa kapat. Hazır olduğunda İleri'ye bas.", Location = new Point(15, 38), Size = new Size(470, 28), ForeColor = Color.FromArgb(91, 79, 103) });
            body.Controls.Add(note);
            next.Text = "İleri >";
        }
        else if (value == 1)
        {
            title.Text = "MIVORIA Manager kaldırılıyor";
            subtitle.Text = "Dosyalar ve kısayollar temizleniyor.";
            body.Controls.Add(new Label { Text = "Kaldırma durumu", Location = new Point(25, 43), Size = new Size(490, 25), Font = new Font("Segoe UI", 10F, FontStyle.Bold) });
            status.Location = new Point(25, 81);
            progress.Location = new Point(25, 113);
            progress.Size = new Size(500, 18);
            body.Controls.Add(status);
            body.Controls.Add(progress);
            body.Controls.Add(removalItems);
        }
        else
        {
            title.Text = "Kaldırma tamamlandı";
            subtitle.Text = "MIVORIA Manager kaldırma işlemi tamamlandı.";
            body.Controls.Add(new Label { Text = "✓", Location = new Point(28, 30), Size = new Size(60, 60), TextAlign = ContentAlignment.MiddleCenter, Font = new Font("Segoe UI Symbol", 30F, FontStyle.Bold), ForeColor = Color.White, BackColor = Color.FromArgb(112, 49, 165) });
            body.Controls.Add(new Label { Text = "İşlem tamamlandı", Location = new Point(108, 36), Size = new Size(380, 28), Font = new Font("Segoe UI", 14F, FontStyle.Bold), ForeColor = Color.FromArgb(46, 34, 58) });
            body.Controls.Add(new Label { Text = "Sihirbazı kapatmak için Bitir'e bas.", Location = new Point(108, 69), Size = new Size(380, 30), ForeColor = Color.FromArgb(102, 90, 112) });
            next.Text = "Bitir";
        }
        // Runs after the page's controls have been added, over the whole form.
        WizardTheme.Apply(this);
        // Forces an immediate repaint, because StartRemoval keeps the UI thread busy right after
        // switching pages.
        body.Refresh();
    }
}
