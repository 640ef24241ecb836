/*
 * Builds three pages of the main window in code: exhaust sound banks, trucks, and fine tuning.
 * Each page goes into the same cell of the root grid (row 1, column 1), so the pages overlap and
 * start collapsed. Key controls are kept in fields, and buttons and the search box hand their
 * events to other methods such as AddSoundBanks, RenderSoundBankRows and AddTruckProfile.
 * BuildSoundManagerPages ends by calling BuildFineTuningPage. That method creates a 220 ms save
 * timer, loads the saved fine tuning settings and refreshes the controls.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

internal sealed partial class MainWindow : Window {
    /// <summary>
    /// Builds the exhaust page and the trucks page in that order, then hides both and builds the
    /// fine tuning page. Each page is added to the root after the one before it.
    /// </summary>
    private void BuildSoundManagerPages(Grid root) {
        exhaustContent = CreateContentPageGrid();
        // The exhaust and fine tuning pages both get this 46-pixel left margin. The trucks page
        // does not.
        exhaustContent.Margin = new Thickness(46, 0, 0, 0);

        StackPanel stack = new StackPanel();
        // The star column takes the free width and the Auto column sizes to its content, so the
        // heading fills the row and the add button sits at the right edge. The same two-column
        // pattern is used for every header row below.
        Grid toolbar = new Grid {
            Margin = new Thickness(0, 0, 0, 18)
        };
        toolbar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        toolbar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        StackPanel heading = new StackPanel();
        heading.Children.Add(MakePageText("Egzoz sesleri", 19, true, Color.FromRgb(236, 235, 235)));
        heading.Children.Add(MakePageText("Eklenti klasöründeki ses bankalarını yönetin ve hangi kamyonlarda çalacaklarını seçin.", 12, false, Color.FromRgb(142, 139, 139)));
        Grid.SetColumn(heading, 0);
        toolbar.Children.Add(heading);
        Button add = CreatePageButton("Ses ekle", true);
        add.Click += delegate { AddSoundBanks(); };
        Grid.SetColumn(add, 1);
        toolbar.Children.Add(add);
        stack.Children.Add(toolbar);

        Grid searchRow = new Grid { Margin = new Thickness(0, 0, 0, 12) };
        searchRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        searchRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        // The search box is returned through the out parameter so the handler below can read its
        // text. The returned Border is what goes into the layout.
        TextBox search; Border searchBox = CreateSearchField("Banka ve olay ara", 330, out search);
        // Runs on every text change, so rows are rendered again on each keystroke with the current
        // filter text.
        search.TextChanged += delegate { RenderSoundBankRows(search.Text); };
        Grid.SetColumn(searchBox, 0);
        searchRow.Children.Add(searchBox);
        // Starts as an empty string and is stored in a field. Nothing in this method sets its
        // text.
        exhaustCountText = MakePageText("", 11, false, Color.FromRgb(142, 139, 139));
        exhaustCountText.VerticalAlignment = VerticalAlignment.Center;
        Grid.SetColumn(exhaustCountText, 1);
        searchRow.Children.Add(exhaustCountText);
        stack.Children.Add(searchRow);

        // Stored in a field and left empty here. The method adds no bank rows to it.
        exhaustBankList = new StackPanel();
        stack.Children.Add(exhaustBankList);
        Border page = new Border {
            Padding = new Thickness(0, 26, 12, 24),
            Child = stack
        };
        // With CanContentScroll off, scrolling moves by pixels rather than by whole child items.
        // With deferred scrolling off, the content moves live while the thumb is dragged.
        // Disabling the horizontal bar limits the content width to the viewport.
        ScrollViewer scroll = new ScrollViewer {
            Content = page,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Background = Brushes.Transparent,
            CanContentScroll = false,
            IsDeferredScrollingEnabled = false
        };
        ApplyDarkScrollStyle(scroll);
        EnableSmoothWheelScroll(scroll);
        exhaustContent.Children.Add(scroll);
        // Row 1, column 1 is shared by all three pages, so only their Visibility decides which one
        // is seen.
        Grid.SetRow(exhaustContent, 1);
        Grid.SetColumn(exhaustContent, 1);
        root.Children.Add(exhaustContent);

        trucksContent = CreateContentPageGrid();
        Grid layout = new Grid();
        // The Auto row holds the header at its natural height. The star row gives the rest of the
        // height to the body, so the body's own scrollers handle the overflow.
        layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        Grid top = new Grid { Margin = new Thickness(0, 0, 0, 18) };
        top.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        top.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        StackPanel truckHeading = new StackPanel();
        truckHeading.Children.Add(MakePageText("Kamyonlar", 19, true, Color.FromRgb(236, 235, 235)));
        truckHeading.Children.Add(MakePageText("Her kamyonda hangi bankaların çalacağını seçin. Kamyona özel bankalar tüm kamyonlara verilenlerden önce gelir.", 12, false, Color.FromRgb(142, 139, 139)));
        Grid.SetColumn(truckHeading, 0);
        top.Children.Add(truckHeading);
        Button addTruck = CreatePageButton("Kamyon ekle...", true);
        addTruck.Click += delegate { AddTruckProfile(); };
        Grid.SetColumn(addTruck, 1);
        top.Children.Add(addTruck);
        Grid.SetRow(top, 0);
        layout.Children.Add(top);

        Grid trucksBody = new Grid();
        // The profile list gets a fixed 270-pixel column and the detail pane takes the rest. Each
        // side has its own ScrollViewer, so they scroll separately.
        trucksBody.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(270) });
        trucksBody.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        truckProfileList = new StackPanel();
        ScrollViewer profileScroll = new ScrollViewer {
            Content = truckProfileList,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Background = Brushes.Transparent,
            CanContentScroll = false,
            IsDeferredScrollingEnabled = false
        };
        ApplyDarkScrollStyle(profileScroll);
        EnableSmoothWheelScroll(profileScroll);
        Grid.SetColumn(profileScroll, 0);
        trucksBody.Children.Add(profileScroll);
        StackPanel truckDetail = new StackPanel();
        Grid detailHeader = new Grid { Margin = new Thickness(8, 0, 0, 18) };
        detailHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        detailHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        StackPanel detailLabels = new StackPanel();
        // These defaults show the all-trucks state: the title reads "all trucks" and the subtitle
        // says these banks play beneath each truck's own banks.
        truckDetailTitle = MakePageText("Tüm kamyonlar", 16, true, Color.FromRgb(225, 223, 225));
        truckDetailId = MakePageText("Tüm kamyonlarda, her kamyonun kendi bankalarının altında çalar", 11, false, Color.FromRgb(142, 139, 139));
        // The name editor sits between the title and the id text and starts collapsed. Nothing in
        // this method makes it visible.
        truckDetailNameEditor = new TextBox {
            Height = 32,
            Padding = new Thickness(8, 5, 8, 4),
            Background = new SolidColorBrush(Color.FromRgb(25, 24, 25)),
            Foreground = Brushes.White,
            BorderBrush = new SolidColorBrush(Color.FromRgb(151, 77, 204)),
            Visibility = Visibility.Collapsed
        };
        detailLabels.Children.Add(truckDetailTitle);
        detailLabels.Children.Add(truckDetailNameEditor);
        detailLabels.Children.Add(truckDetailId);
        Grid.SetColumn(detailLabels, 0);
        detailHeader.Children.Add(detailLabels);
        StackPanel detailActions = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Top };
        // The rename and remove buttons are kept in fields. Their handlers act on whatever truck
        // is selected, not on a truck fixed when the page is built.
        truckRenameButton = CreatePageButton("Yeniden adlandır", false);
        truckRenameButton.Margin = new Thickness(0, 0, 8, 0);
        truckRemoveButton = CreatePageButton("Çıkar", false);
        truckRemoveButton.Foreground = new SolidColorBrush(Color.FromRgb(221, 125, 125));
        truckRenameButton.Click += delegate { RenameSelectedTruck(); };
        truckRemoveButton.Click += delegate { RemoveSelectedTruck(); };
        detailActions.Children.Add(truckRenameButton);
        detailActions.Children.Add(truckRemoveButton);
        Grid.SetColumn(detailActions, 1);
        detailHeader.Children.Add(detailActions);
        truckDetail.Children.Add(detailHeader);
        truckBankList = new StackPanel();
        truckDetail.Children.Add(truckBankList);
        // Left alignment stops the StackPanel from stretching the button across the detail pane's
        // full width. The top margin of 14 separates it from the bank list above.
        Button addBank = CreatePageButton("Banka ekle...", false);
        addBank.Margin = new Thickness(8, 14, 0, 0);
        addBank.HorizontalAlignment = HorizontalAlignment.Left;
        addBank.Click += delegate { ChooseBankForTruck(); };
        truckDetail.Children.Add(addBank);
        ScrollViewer detailScroll = new ScrollViewer {
            Content = truckDetail,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Background = Brushes.Transparent,
            CanContentScroll = false,
            IsDeferredScrollingEnabled = false
        };
        ApplyDarkScrollStyle(detailScroll);
        EnableSmoothWheelScroll(detailScroll);
        Grid.SetColumn(detailScroll, 1);
        trucksBody.Children.Add(detailScroll);
        Grid.SetRow(trucksBody, 1);
        layout.Children.Add(trucksBody);
        trucksContent.Children.Add(layout);
        Grid.SetRow(trucksContent, 1);
        Grid.SetColumn(trucksContent, 1);
        root.Children.Add(trucksContent);
        // Both pages start hidden. The fine tuning page hides itself in its own builder, so all
        // three start collapsed.
        exhaustContent.Visibility = Visibility.Collapsed;
        trucksContent.Visibility = Visibility.Collapsed;
        // Called last, so the fine tuning page is added to the root after the other two.
        BuildFineTuningPage(root);
    }

    /// <summary>
    /// Lays out the fine tuning controls in sections. It then creates the save timer, loads the
    /// stored settings and pushes them into the controls.
    /// </summary>
    private void BuildFineTuningPage(Grid root) {
        fineTuningContent = CreateContentPageGrid();
        fineTuningContent.Margin = new Thickness(46, 0, 0, 0);
        Grid layout = new Grid();
        // A single star row makes the scroller fill the page height, so tall content scrolls
        // instead of being clipped.
        layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        StackPanel stack = new StackPanel();
        Grid top = new Grid { Margin = new Thickness(0, 0, 0, 20) };
        top.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        top.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        StackPanel heading = new StackPanel();
        heading.Children.Add(MakePageText("İnce ayar", 19, true, Color.FromRgb(236, 235, 235)));
        heading.Children.Add(MakePageText("Eklenti ayarları kaydedilir ve eklenti çalışırken otomatik yeniden yüklenir.", 12, false, Color.FromRgb(142, 139, 139)));
        Grid.SetColumn(heading, 0);
        top.Children.Add(heading);
        Button reset = CreatePageButton("Varsayılanlara sıfırla", false);
        reset.Click += delegate {
            // The language check ignores case, so "tr" and "TR" both give the Turkish texts. Any
            // other code, including null, gives English.
            bool tr = string.Equals(activeLanguageCode, "tr", StringComparison.OrdinalIgnoreCase);
            string title = tr ? "İnce ayarlar sıfırlansın mı?" : "Reset fine tuning?";
            string body = tr ? "Bu sayfadaki tüm ayarlar varsayılan değerlerine döner." : "All settings on this page will return to their default values.";
            string button = tr ? "Sıfırla" : "Reset";
            // If the user declines, the handler returns before anything changes.
            if (!ShowThemedConfirmation(title, body, button)) return;
            // The order matters. The settings object is replaced first, the controls are refreshed
            // from it, and the result is saved at once rather than through the delayed save timer.
            fineTuningSettings = CreateDefaultFineTuningSettings();
            RefreshFineTuningControls();
            SaveFineTuningSettings();
        };
        Grid.SetColumn(reset, 1);
        top.Children.Add(reset);
        stack.Children.Add(top);

        AddFineSection(stack, "Oyun sesleri");
        // The first argument is the setting key and the second is the group it belongs to, here
        // the same empty value used by the other top-level toggles in this section. The two texts
        // are the label and the description shown under it.
        AddFineToggle(stack, "mute_game_sounds", "", "Oyunun seslerini değiştir", "Ses modunun kendi motor, kabin, menü müziği veya navigasyon sesi varsa oyunununkini sustur", true);
        AddFineToggle(stack, "menu_music", "", "Menü müziği", "Menülerde ve oyun duraklatıldığında ses modunun müziğini çal", true);
        AddFineToggle(stack, "navigation_voice", "", "Navigasyon sesi", "Ses modunun navigasyon sesini çal. Ses konuşurken oyunun sesli navigasyonu açılır.", true);
        stack.Children.Add(MakePageText("Bir ses modu çalarken, değiştirdiği her sesin oyundaki orijinali susturulur. Oyun içi ses ayarlarınız olduğu gibi kalır.", 11, false, Color.FromRgb(142, 139, 139)));

        AddFineSection(stack, "Takip kamerası");
        // Every control in this section uses the chase_camera group. The first argument is the key
        // inside that group, for example enabled or strength.
        AddFineToggle(stack, "enabled", "chase_camera", "Mesafeyle azalt", "", true);
        // This slider runs from 0.5 to 20 with unit "m". The number pair after the unit is 1, 1
        // here, while the percent sliders below use 100, 1.
        AddFineSlider(stack, "reference_distance", "chase_camera", "Tam ses mesafesi", 0.5, 20, "m", 1, 1, "");
        AddFineSlider(stack, "strength", "chase_camera", "Azalma şiddeti", 0, 100, "%", 100, 1, "");
        AddFineSlider(stack, "min_volume", "chase_camera", "En düşük ses düzeyi", 0, 100, "%", 100, 1, "Kamera ne kadar uzakta olursa olsun");
        stack.Children.Add(MakePageText("Takip kamerası uzaklaştıkça kamyon sesleri azalır. Sesler hiçbir zaman ses düzeyi ayarınızdan yüksek olmaz.", 11, false, Color.FromRgb(142, 139, 139)));

        AddFineSection(stack, "Kabin içi");
        AddFineSlider(stack, "outside_closed", "cabin", "Dış sesler, camlar kapalı", 0, 100, "%", 100, 1, "");
        AddFineSlider(stack, "outside_open", "cabin", "Dış sesler, camlar açık", 0, 100, "%", 100, 1, "");
        AddFineToggle(stack, "lowpass", "cabin", "Camın ardından boğuk duyulsun", "Dış seslerin tiz frekanslarını yumuşat", true);
        // Both cutoff sliders run from 500 to 20000 Hz and use the 1, 0 pair after the unit, the
        // same pair as the millisecond sliders further down.
        AddFineSlider(stack, "lowpass_closed_hz", "cabin", "Boğukluk, camlar kapalı", 500, 20000, "Hz", 1, 0, "");
        AddFineSlider(stack, "lowpass_open_hz", "cabin", "Boğukluk, camlar açık", 500, 20000, "Hz", 1, 0, "");
        AddFineToggle(stack, "feed_cabin_out", "cabin", "Cam karışımını ses modlarıyla paylaş", "Ses modlarının, camların ne kadar açık olduğuna tepki vermesini sağlar.", false);
        stack.Children.Add(MakePageText("Kabindeyken dışarıdan ne kadar ses duyacağınızı; iki cam da kapalıyken ve tamamen açıkken ayarlayın.", 11, false, Color.FromRgb(142, 139, 139)));

        AddFineSection(stack, "Arka plan");
        // The fade-out slider goes up to 5000 ms and the fade-in slider up to 3000 ms. Both start
        // at 0.
        AddFineSlider(stack, "fade_out_ms", "focus", "Oyun odağı kaybedince sesi yavaşça kıs", 0, 5000, "ms", 1, 0, "");
        AddFineSlider(stack, "fade_in_ms", "focus", "Sesi yavaşça geri aç", 0, 3000, "ms", 1, 0, "");
        stack.Children.Add(MakePageText("Yalnızca oyunun “Arka planda ses çal” seçeneği kapalıyken geçerlidir.", 11, false, Color.FromRgb(142, 139, 139)));

        AddFineSection(stack, "Gelişmiş");
        // The log level selector is built by its own method and sits first in the advanced
        // section, above the sound logging toggle.
        AddFineLogLevelSelector(stack);
        AddFineToggle(stack, "log_game_sounds", "", "Tüm oyun seslerini günlüğe yaz", "Ses modu yapanlar için: oyunun çaldığı her sesin adını eklenti günlüğüne yazar", false);

        Border page = new Border {
            Padding = new Thickness(0, 26, 24, 24),
            Child = stack
        };
        // PanningMode.VerticalOnly turns touch drags into vertical scrolling only. The other
        // properties match the scrollers on the sound pages.
        ScrollViewer scroll = new ScrollViewer {
            Content = page,
            Margin = new Thickness(0),
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Background = Brushes.Transparent,
            CanContentScroll = false,
            IsDeferredScrollingEnabled = false,
            PanningMode = PanningMode.VerticalOnly
        };
        ApplyDarkScrollStyle(scroll);
        EnableSmoothWheelScroll(scroll);
        layout.Children.Add(scroll);
        fineTuningContent.Children.Add(layout);
        Grid.SetRow(fineTuningContent, 1);
        Grid.SetColumn(fineTuningContent, 1);
        root.Children.Add(fineTuningContent);
        fineTuningContent.Visibility = Visibility.Collapsed;
        // Each tick stops the timer before saving, so every run of the timer ends in one save 220
        // ms after it starts.
        fineTuningSaveTimer = new DispatcherTimer {
            Interval = TimeSpan.FromMilliseconds(220)
        };
        fineTuningSaveTimer.Tick += delegate {
            fineTuningSaveTimer.Stop();
            SaveFineTuningSettings();
        };
        // Runs after every control above exists and after the timer is made, so the refresh has
        // controls to fill from the loaded settings.
        fineTuningSettings = LoadFineTuningSettings();
        RefreshFineTuningControls();
    }
}
