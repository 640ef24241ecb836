/*
 * Runs the sidebar navigation and the motion around it. It builds each navigation button, switches
 * the visible page when one is clicked, fades elements and pages in and out, animates the sidebar
 * width and localizes the preferences panel. A click clears the selection on every item, selects
 * the clicked one and re-renders them all. It then compares the item's Turkish label with fixed
 * page names to decide which content is shown. The shared reduceMotion flag makes each animation
 * jump to its end state, and SetReduceMotion also snaps running animations to rest. Page fades
 * keep a counter per element in pageTransitionTokens, so a fade that has been replaced changes
 * nothing when it completes.
 */
using System;
using System.Drawing;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DrawingFont = System.Drawing.Font;
using DrawingPoint = System.Drawing.Point;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;
using MessageBoxResult = System.Windows.MessageBoxResult;
using ContextMenu = System.Windows.Controls.ContextMenu;
using MenuItem = System.Windows.Controls.MenuItem;
using Point = System.Windows.Point;
using Size = System.Windows.Size;
using FormsComboBox = System.Windows.Forms.ComboBox;
using FormsHorizontalAlignment = System.Windows.Forms.HorizontalAlignment;

internal sealed partial class MainWindow : Window
{
    /// <summary>
    /// Fades the element over 140 ms. FillBehavior.Stop lets the property drop back to its base
    /// value when the animation ends, so the Completed handler clears the animation and writes the
    /// final opacity and visibility as local values. When showing, the element becomes Visible at
    /// opacity 0 before the fade starts. When hiding, it is collapsed only after the fade has run.
    /// </summary>
    private void AnimateVisibility(UIElement element, bool visible)
    {
        if (element == null) return;
        if (reduceMotion)
        {
            // An active opacity animation would override the local value set next, so it is
            // removed first.
            element.BeginAnimation(UIElement.OpacityProperty, null);
            element.Opacity = visible ? 1 : 0;
            element.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            return;
        }
        if (visible)
        {
            element.Visibility = Visibility.Visible;
            element.Opacity = 0;
        }
        // The element is not collapsed here when hiding; that waits for Completed so the fade-out
        // stays visible.
        var opacity = new System.Windows.Media.Animation.DoubleAnimation { To = visible ? 1 : 0, Duration = TimeSpan.FromMilliseconds(140), FillBehavior = System.Windows.Media.Animation.FillBehavior.Stop };
        opacity.Completed += (s, e) =>
        {
            element.BeginAnimation(UIElement.OpacityProperty, null);
            element.Opacity = visible ? 1 : 0;
            element.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        };
        element.BeginAnimation(UIElement.OpacityProperty, opacity);
    }

    /// <summary>
    /// Steps the sidebar column and the header sidebar column together on a DispatcherTimer that
    /// ticks about every 16 ms for 190 ms. Both columns receive the same width so the header stays
    /// aligned with the sidebar.
    /// </summary>
    private void AnimateSidebar(double target)
    {
        // A previous timer is stopped so two tick handlers never write widths at once. The new
        // animation starts from whatever width the old one had reached.
        if (sidebarAnimation != null)
        {
            sidebarAnimation.Stop();
            sidebarAnimation = null;
        }
        // 224 matches the expanded width used in SetReduceMotion; 64 is the compact width.
        double startValue = sidebarColumn == null ? 224 : sidebarColumn.Width.Value;
        // Before the window is loaded, or with reduced motion, both widths jump straight to the
        // target.
        if (reduceMotion || !IsLoaded)
        {
            sidebarColumn.Width = new GridLength(target);
            headerSidebarColumn.Width = new GridLength(target);
            return;
        }
        // Start, end and start time live in fields that the tick closure reads.
        sidebarAnimationFrom = startValue;
        sidebarAnimationTo = target;
        sidebarAnimationStarted = DateTime.UtcNow;
        sidebarAnimation = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromMilliseconds(16) };
        sidebarAnimation.Tick += (s, e) =>
        {
            // Progress comes from elapsed wall-clock time, not from the number of ticks, so late
            // or dropped ticks do not stretch the 190 ms run. For example, 95 ms elapsed gives
            // 0.5.
            double progress = Math.Min(1, (DateTime.UtcNow - sidebarAnimationStarted).TotalMilliseconds / 190.0);
            // Smoothstep easing, 3p² − 2p³: slow at both ends. At p = 0.25 eased = 0.0625 × 2.5 =
            // 0.15625, so going from 224 to 64 gives 224 − 160 × 0.15625 = 199.
            double eased = progress * progress * (3 - 2 * progress);
            double width = sidebarAnimationFrom + (sidebarAnimationTo - sidebarAnimationFrom) * eased;
            sidebarColumn.Width = new GridLength(width);
            headerSidebarColumn.Width = new GridLength(width);
            // Progress is clamped to 1, where eased is exactly 1, so the last tick lands on the
            // target width before the timer stops.
            if (progress >= 1)
            {
                sidebarAnimation.Stop();
                sidebarAnimation = null;
            }
        };
        sidebarAnimation.Start();
    }

    /// <summary>
    /// Stores the flag and switches the language popup between Fade and None. Turning reduction on
    /// also forces every in-flight animation in the sidebar, the material picker and the preference
    /// switches to its resting value. Turning it off only updates the flag and the popup.
    /// </summary>
    private void SetReduceMotion(bool reduced)
    {
        reduceMotion = reduced;
        if (languagePopup != null) languagePopup.PopupAnimation = reduced ? System.Windows.Controls.Primitives.PopupAnimation.None : System.Windows.Controls.Primitives.PopupAnimation.Fade;
        // A sidebar timer still running is stopped, and the width is set from compactSidebar: 64
        // when compact, 224 otherwise.
        if (reduced && sidebarAnimation != null)
        {
            sidebarAnimation.Stop();
            sidebarAnimation = null;
            double target = compactSidebar ? 64 : 224;
            sidebarColumn.Width = new GridLength(target);
            headerSidebarColumn.Width = new GridLength(target);
        }
        if (!reduced) return;
        foreach (var toggle in preferenceSwitches) ApplyPreferenceSwitchVisual(toggle, false);
        if (materialSelectionTransform != null)
        {
            materialSelectionTransform.BeginAnimation(TranslateTransform.XProperty, null);
            // The selection highlight offset is the material index times 66, so index 2 rests at X
            // = 132.
            materialSelectionTransform.X = windowMaterial * 66.0;
        }
        // materialTextScales, materialButtons and materialTextGlows are read by the same index, so
        // the last two need at least as many entries as the first. A button under the mouse keeps
        // its hover scale of 1.055 and glow of 0.48.
        for (int i = 0; i < materialTextScales.Count; i++)
        {
            materialTextScales[i].BeginAnimation(ScaleTransform.ScaleXProperty, null);
            materialTextScales[i].BeginAnimation(ScaleTransform.ScaleYProperty, null);
            materialTextScales[i].ScaleX = materialTextScales[i].ScaleY = materialButtons[i].IsMouseOver ? 1.055 : 1.0;
            materialTextGlows[i].BeginAnimation(System.Windows.Media.Effects.DropShadowEffect.OpacityProperty, null);
            materialTextGlows[i].Opacity = materialButtons[i].IsMouseOver ? 0.48 : 0.0;
        }
        // Each navigation item is reset to the look its current state implies. The surface is
        // transparent, the text is lighter when selected or hovered, and glow and enlarged scale
        // apply only on hover.
        foreach (var item in navigationItems)
        {
            if (item.SurfaceBrush != null)
            {
                item.SurfaceBrush.BeginAnimation(SolidColorBrush.ColorProperty, null);
                item.SurfaceBrush.Color = System.Windows.Media.Colors.Transparent;
            }
            if (item.TextBrush != null)
            {
                item.TextBrush.BeginAnimation(SolidColorBrush.ColorProperty, null);
                item.TextBrush.Color = item.Selected || item.Hovered ? System.Windows.Media.Color.FromRgb(245, 238, 255) : System.Windows.Media.Color.FromRgb(218, 221, 229);
            }
            if (item.TextGlow != null)
            {
                item.TextGlow.BeginAnimation(System.Windows.Media.Effects.DropShadowEffect.OpacityProperty, null);
                item.TextGlow.Opacity = item.Hovered ? 0.34 : 0;
            }
            if (item.LabelScale != null)
            {
                item.LabelScale.BeginAnimation(ScaleTransform.ScaleXProperty, null);
                item.LabelScale.BeginAnimation(ScaleTransform.ScaleYProperty, null);
                item.LabelScale.ScaleX = item.LabelScale.ScaleY = item.Hovered ? 1.055 : 1;
            }
            // The accent bar is hidden and AccentVisible cleared on every item; the selection
            // frame moved afterwards marks the selected item instead.
            item.Accent.BeginAnimation(UIElement.OpacityProperty, null);
            item.Accent.Opacity = 0;
            item.Accent.Visibility = Visibility.Hidden;
            item.AccentVisible = false;
            item.LabelText.BeginAnimation(UIElement.OpacityProperty, null);
            // Labels, counts, group headings and the brand text are collapsed in compact mode,
            // where only icons show.
            item.LabelText.Visibility = compactSidebar ? Visibility.Collapsed : Visibility.Visible;
            item.LabelText.Opacity = compactSidebar ? 0 : 1; if (item.CountText != null) { item.CountText.BeginAnimation(UIElement.OpacityProperty, null); item.CountText.Visibility = compactSidebar ? Visibility.Collapsed : Visibility.Visible; }
        }
        foreach (var group in navigationGroups) { group.Text.BeginAnimation(UIElement.OpacityProperty, null); group.Text.Visibility = compactSidebar ? Visibility.Collapsed : Visibility.Visible; }
        if (brandManagerText != null) { brandManagerText.BeginAnimation(UIElement.OpacityProperty, null); brandManagerText.Visibility = compactSidebar ? Visibility.Collapsed : Visibility.Visible; }
        // Runs after all accents are cleared, with false as its argument, unlike the click
        // handler, which passes true.
        MoveNavigationSelectionFrame(false);
    }

    /// <summary>
    /// windowSectionTitle stays null until the preferences panel exists, so earlier calls do
    /// nothing.
    /// </summary>
    private void UpdatePreferenceLocalization()
    {
        if (windowSectionTitle == null) return;
        var strings = GetPreferenceStrings(activeLanguageCode);
        // Indexes 0 to 7 fill the titles and descriptions, and material button i takes index 8 +
        // i. The arrays hold 13 entries, so at most five material buttons can be labelled without
        // going out of range.
        windowSectionTitle.Text = strings[0]; materialTitle.Text = strings[1]; materialDescription.Text = strings[2]; compactTitle.Text = strings[3]; compactDescription.Text = strings[4]; motionSectionTitle.Text = strings[5]; reduceMotionTitle.Text = strings[6]; reduceMotionDescription.Text = strings[7]; for (int i = 0; materialButtons != null && i < materialButtons.Length; i++) materialButtonTexts[i].Text = strings[8 + i];
        if (sidebarModeButton != null) sidebarModeButton.ToolTip = CreateCaptionToolTip(GetSidebarModeTooltip());
        // In compact mode the labels are collapsed, so each navigation button's tooltip carries
        // the translated label. Tooltips are only refreshed here while compact.
        if (compactSidebar) foreach (var item in navigationItems) item.Button.ToolTip = CreateCaptionToolTip(TranslateNavigation(item.TurkishLabel, GetStrings(activeLanguageCode), activeLanguageCode));
    }

    /// <summary>
    /// Returns 13 strings in a fixed order: eight section texts, then five material names. Acrylic
    /// and Mica stay untranslated in every language. Any code without a case, including null, falls
    /// back to English. A new language needs all 13 entries in the same order.
    /// </summary>
    private static string[] GetPreferenceStrings(string code)
    {
        switch (code)
        {
            case "tr": return new[] { "Pencere", "Pencere malzemesi", "Windows görsel efektini seçin", "Dar kenar çubuğu", "Yalnızca simgeleri göster", "Erişilebilirlik", "Hareketi azalt", "Sayfalar ve menüler arasındaki animasyonları kapat", "Otomatik", "Acrylic", "Mica", "Yerleşik", "Düz" };
            case "de": return new[] { "Fenster", "Fenstermaterial", "Windows-Visuelleffekt auswählen", "Kompakte Seitenleiste", "Nur Symbole anzeigen", "Barrierefreiheit", "Animationen reduzieren", "Animationen zwischen Seiten und Menüs ausschalten", "Automatisch", "Acrylic", "Mica", "System", "Einfarbig" };
            case "fr": return new[] { "Fenêtre", "Matériau de la fenêtre", "Choisir l’effet visuel Windows", "Barre latérale compacte", "Afficher uniquement les icônes", "Accessibilité", "Réduire les animations", "Désactiver les animations entre les pages et les menus", "Automatique", "Acrylic", "Mica", "Natif", "Uni" };
            case "es": return new[] { "Ventana", "Material de la ventana", "Elegir el efecto visual de Windows", "Barra lateral compacta", "Mostrar solo iconos", "Accesibilidad", "Reducir movimiento", "Desactivar animaciones entre páginas y menús", "Automático", "Acrylic", "Mica", "Nativo", "Sólido" };
            case "pl": return new[] { "Okno", "Materiał okna", "Wybierz efekt wizualny systemu Windows", "Kompaktowy pasek boczny", "Pokaż tylko ikony", "Ułatwienia dostępu", "Ogranicz animacje", "Wyłącz animacje między stronami i menu", "Automatycznie", "Acrylic", "Mica", "Natywny", "Jednolity" };
            case "sv": return new[] { "Fönster", "Fönstermaterial", "Välj Windows-utseendeffekt", "Kompakt sidofält", "Visa endast ikoner", "Tillgänglighet", "Minska rörelser", "Stäng av animeringar mellan sidor och menyer", "Automatiskt", "Acrylic", "Mica", "Inbyggt", "Enfärgat" };
            case "ar": return new[] { "النافذة", "مظهر النافذة", "اختر تأثير Windows المرئي", "الشريط الجانبي المصغر", "إظهار الأيقونات فقط", "إمكانية الوصول", "تقليل الحركة", "إيقاف الرسوم المتحركة بين الصفحات والقوائم", "تلقائي", "Acrylic", "Mica", "مدمج", "مصمت" };
            case "nl": return new[] { "Venster", "Venstermateriaal", "Windows-visueel effect kiezen", "Compacte zijbalk", "Alleen pictogrammen tonen", "Toegankelijkheid", "Minder beweging", "Animaties tussen pagina’s en menu’s uitschakelen", "Automatisch", "Acrylic", "Mica", "Ingebouwd", "Effen" };
            case "it": return new[] { "Finestra", "Materiale della finestra", "Scegli l’effetto visivo di Windows", "Barra laterale compatta", "Mostra solo le icone", "Accessibilità", "Riduci movimento", "Disattiva le animazioni tra pagine e menu", "Automatico", "Acrylic", "Mica", "Integrato", "Tinta unita" };
            case "pt": return new[] { "Janela", "Material da janela", "Escolher o efeito visual do Windows", "Barra lateral compacta", "Mostrar apenas ícones", "Acessibilidade", "Reduzir movimento", "Desativar animações entre páginas e menus", "Automático", "Acrylic", "Mica", "Nativo", "Sólido" };
            case "da": return new[] { "Vindue", "Vinduesmateriale", "Vælg Windows-visuel effekt", "Kompakt sidepanel", "Vis kun ikoner", "Tilgængelighed", "Reducer bevægelse", "Slå animationer mellem sider og menuer fra", "Automatisk", "Acrylic", "Mica", "Indbygget", "Ensfarvet" };
            case "nb": return new[] { "Vindu", "Vindusmateriale", "Velg visuell Windows-effekt", "Kompakt sidestolpe", "Vis bare ikoner", "Tilgjengelighet", "Reduser bevegelse", "Slå av animasjoner mellom sider og menyer", "Automatisk", "Acrylic", "Mica", "Innebygd", "Heldekkende" };
            case "fi": return new[] { "Ikkuna", "Ikkunan materiaali", "Valitse Windowsin visuaalinen tehoste", "Tiivis sivupalkki", "Näytä vain kuvakkeet", "Helppokäyttötoiminnot", "Vähennä liikettä", "Poista sivujen ja valikoiden animaatiot käytöstä", "Automaattinen", "Acrylic", "Mica", "Sisäinen", "Tasainen" };
            case "cs": return new[] { "Okno", "Materiál okna", "Vyberte vizuální efekt Windows", "Kompaktní postranní panel", "Zobrazit pouze ikony", "Přístupnost", "Omezit pohyb", "Vypnout animace mezi stránkami a nabídkami", "Automaticky", "Acrylic", "Mica", "Vestavěné", "Plné" };
            case "ro": return new[] { "Fereastră", "Materialul ferestrei", "Alege efectul vizual Windows", "Bară laterală compactă", "Afișează doar pictogramele", "Accesibilitate", "Redu mișcarea", "Oprește animațiile dintre pagini și meniuri", "Automat", "Acrylic", "Mica", "Integrat", "Simplu" };
            case "el": return new[] { "Παράθυρο", "Υλικό παραθύρου", "Επιλογή οπτικού εφέ των Windows", "Συμπαγής πλευρική γραμμή", "Εμφάνιση μόνο εικονιδίων", "Προσβασιμότητα", "Μείωση κίνησης", "Απενεργοποίηση κινούμενων εφέ μεταξύ σελίδων και μενού", "Αυτόματο", "Acrylic", "Mica", "Ενσωματωμένο", "Συμπαγές" };
            case "hu": return new[] { "Ablak", "Ablak anyaga", "Windows vizuális effektus kiválasztása", "Kompakt oldalsáv", "Csak ikonok megjelenítése", "Akadálymentesség", "Mozgás csökkentése", "Oldalak és menük közötti animációk kikapcsolása", "Automatikus", "Acrylic", "Mica", "Beépített", "Egyszínű" };
            case "uk": return new[] { "Вікно", "Матеріал вікна", "Виберіть візуальний ефект Windows", "Компактна бічна панель", "Показувати лише піктограми", "Спеціальні можливості", "Зменшити рух", "Вимкнути анімацію між сторінками та меню", "Автоматично", "Acrylic", "Mica", "Вбудований", "Суцільний" };
            default: return new[] { "Window", "Window material", "Choose the Windows visual effect", "Compact sidebar", "Show icons only", "Accessibility", "Reduce motion", "Turn off animations between pages and menus", "Automatic", "Acrylic", "Mica", "Native", "Solid" };
        }
    }

    /// <summary>
    /// Builds one sidebar button and registers its NavigationItemVisual in navigationItems. The
    /// Turkish label is both the displayed text and the key the click handler matches against page
    /// names. englishLabel is only stored on the visual here.
    /// </summary>
    private void AddNavigationItem(StackPanel menu, string icon, string label, string englishLabel, string count)
    {
        // OverridesDefaultStyle together with the template set below replaces the standard button
        // chrome, leaving only a transparent rounded border around the content.
        var button = new Button { Height = 32, Margin = new Thickness(0, 1, 0, 1), Padding = new Thickness(0), BorderThickness = new Thickness(0), Background = System.Windows.Media.Brushes.Transparent, FocusVisualStyle = null, Cursor = System.Windows.Input.Cursors.Hand, OverridesDefaultStyle = true, HorizontalContentAlignment = HorizontalAlignment.Stretch, VerticalContentAlignment = VerticalAlignment.Stretch };
        var template = new ControlTemplate(typeof(Button));
        var border = new FrameworkElementFactory(typeof(Border));
        border.SetValue(Border.BackgroundProperty, System.Windows.Media.Brushes.Transparent);
        border.SetValue(Border.CornerRadiusProperty, new CornerRadius(6));
        var presenter = new FrameworkElementFactory(typeof(ContentPresenter));
        presenter.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Stretch);
        presenter.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Stretch);
        border.AppendChild(presenter);
        template.VisualTree = border;
        button.Template = template;
        // Columns: a fixed 29-wide icon column, a star column for the label and an auto column for
        // the optional count.
        var grid = new Grid { Margin = new Thickness(10, 0, 9, 0) };
        var iconColumn = new ColumnDefinition { Width = new GridLength(29) };
        var labelColumn = new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) };
        grid.ColumnDefinitions.Add(iconColumn);
        grid.ColumnDefinitions.Add(labelColumn);
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        var defaultColor = new SolidColorBrush(System.Windows.Media.Color.FromRgb(193, 201, 215));
        FrameworkElement iconVisual = new TextBlock { Text = icon, FontFamily = new System.Windows.Media.FontFamily("Segoe MDL2 Assets"), FontSize = 13, Foreground = defaultColor, VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Left };
        Grid.SetColumn(iconVisual, 0);
        grid.Children.Add(iconVisual);
        // The ScaleTransform is kept as LabelScale so hover code can enlarge the label around its
        // centre.
        var text = new TextBlock { Text = label, FontFamily = new System.Windows.Media.FontFamily("Segoe UI"), FontSize = 12.5, FontWeight = FontWeights.SemiBold, Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(218, 221, 229)), VerticalAlignment = VerticalAlignment.Center, RenderTransformOrigin = new Point(0.5, 0.5), RenderTransform = new ScaleTransform(1, 1) };
        Grid.SetColumn(text, 1);
        grid.Children.Add(text);
        // With a null or empty count no TextBlock is created and CountText stays null, which
        // SetReduceMotion checks before touching it.
        TextBlock countText = null;
        if (!string.IsNullOrEmpty(count))
        {
            countText = new TextBlock { Text = count, FontFamily = new System.Windows.Media.FontFamily("Segoe UI"), FontSize = 11, Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(132, 141, 158)), VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Right };
            Grid.SetColumn(countText, 2);
            grid.Children.Add(countText);
        }
        // The accent bar shares the single cell of the layout grid with the content grid, so it
        // overlays the left edge. It starts Hidden and is shown by the rendering code.
        var accent = new Border { Width = 3, Height = 14, Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(180, 93, 255)), CornerRadius = new CornerRadius(2), HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center, Visibility = Visibility.Hidden };
        var layout = new Grid(); layout.Children.Add(grid); layout.Children.Add(accent);
        var surface = new Border
        {
            CornerRadius = new CornerRadius(6),
            Child = layout
        };
        button.Content = surface;
        var visual = new NavigationItemVisual
        {
            Button = button,
            Surface = surface,
            Accent = accent,
            LabelText = text,
            LabelScale = (ScaleTransform)text.RenderTransform,
            CountText = countText,
            Layout = grid,
            IconColumn = iconColumn,
            LabelColumn = labelColumn,
            IconElement = iconVisual,
            IconMargin = new Thickness(0),
            TurkishLabel = label,
            EnglishLabel = englishLabel,
            Selected = label == "Genel bakış"
        };
        // Rendering happens before the item is listed, so it appears in its correct state from the
        // start.
        RenderNavigationItem(visual);
        navigationItems.Add(visual);
        button.MouseEnter += (s, e) => { visual.Hovered = true; RenderNavigationItem(visual); };
        button.MouseLeave += (s, e) => { visual.Hovered = false; RenderNavigationItem(visual); };
        // Clears Selected and KeyboardRing on every item, selects this one and re-renders all
        // items before moving the selection frame and updating the breadcrumb. Each page's
        // visibility is decided by comparing label with a fixed Turkish page name, so renaming a
        // label stops its page from opening.
        button.Click += (s, e) =>
        {
            foreach (var item in navigationItems)
            {
                item.Selected = false;
                item.KeyboardRing = false;
            }
            visual.Selected = true;
            foreach (var item in navigationItems) RenderNavigationItem(item);
            MoveNavigationSelectionFrame(true);
            if (activePageBreadcrumb != null) activePageBreadcrumb.Text = TranslateNavigation(label, GetStrings(activeLanguageCode), activeLanguageCode);
            // Preferences, overview and installations switch instantly; the pages below fade
            // through TransitionPage.
            if (preferencesContent != null) preferencesContent.Visibility = label == "Tercihler" ? Visibility.Visible : Visibility.Collapsed;
            if (overviewContent != null) overviewContent.Visibility = label == "Genel bakış" ? Visibility.Visible : Visibility.Collapsed;
            // The installation list is refreshed each time its page is opened.
            if (installationsContent != null) { installationsContent.Visibility = label == "Kurulumlar" ? Visibility.Visible : Visibility.Collapsed; if (label == "Kurulumlar") RefreshInstallations(false); }
            if (exhaustContent != null) { TransitionPage(exhaustContent, label == "Egzoz sesleri"); if (label == "Egzoz sesleri") RefreshSoundManagerPages(); }
            if (trucksContent != null) { TransitionPage(trucksContent, label == "Kamyonlar"); if (label == "Kamyonlar") RefreshSoundManagerPages(); }
            // A pending fine-tuning save is stopped and written at once before the settings are
            // reloaded, so unsaved edits are stored rather than replaced by the older file
            // contents.
            if (fineTuningContent != null) { TransitionPage(fineTuningContent, label == "İnce ayar"); if (label == "İnce ayar") { if (fineTuningSaveTimer != null && fineTuningSaveTimer.IsEnabled) { fineTuningSaveTimer.Stop(); SaveFineTuningSettings(); } fineTuningSettings = LoadFineTuningSettings(); RefreshFineTuningControls(); } }
            if (moneyContent != null) TransitionPage(moneyContent, label == "Para");
            if (levelContent != null) TransitionPage(levelContent, label == "Seviye");
            if (godModeContent != null) TransitionPage(godModeContent, label == "Tanrımodu");
            // The overview text is refreshed after every navigation click, whichever page was
            // chosen.
            RefreshOverviewText();
        };
        menu.Children.Add(button);
    }

    /// <summary>
    /// Fades a page in or out over 125 ms with a cubic ease-out. Each call raises the element's
    /// counter, and a finishing fade only applies its end state if its counter is still current.
    /// For example, show then hide quickly: counters 1 then 2; the show's Completed sees 2 ≠ 1 and
    /// returns, leaving the hide in charge.
    /// </summary>
    private void TransitionPage(UIElement element, bool visible)
    {
        if (element == null) return;
        // A page that is already hidden stays hidden; fading it out would first show it over the
        // page being opened.
        if (!visible && element.Visibility == Visibility.Collapsed) return;
        // TryGetValue leaves token at 0 for an element seen for the first time, so its first call
        // stores 1.
        int token; pageTransitionTokens.TryGetValue(element, out token); token++; pageTransitionTokens[element] = token;
        element.BeginAnimation(UIElement.OpacityProperty, null);
        // Opacity goes back to 1 even when hiding, so a later instant show does not leave the page
        // transparent.
        if (reduceMotion || !IsLoaded) { element.Opacity = 1.0; element.Visibility = visible ? Visibility.Visible : Visibility.Collapsed; return; }
        // The page stays Visible while fading out; it is collapsed only when the fade completes.
        element.Visibility = Visibility.Visible;
        if (visible) element.Opacity = 0.0;
        var fade = new System.Windows.Media.Animation.DoubleAnimation { To = visible ? 1.0 : 0.0, Duration = TimeSpan.FromMilliseconds(125), EasingFunction = new System.Windows.Media.Animation.CubicEase { EasingMode = System.Windows.Media.Animation.EasingMode.EaseOut } };
        // The counter check drops stale completions. A current one restores opacity to 1 as a
        // local value and sets the final visibility, so a hidden page is fully opaque the next
        // time it is shown.
        fade.Completed += (s, e) => { if (!pageTransitionTokens.ContainsKey(element) || pageTransitionTokens[element] != token) return; element.BeginAnimation(UIElement.OpacityProperty, null); element.Opacity = 1.0; element.Visibility = visible ? Visibility.Visible : Visibility.Collapsed; };
        element.BeginAnimation(UIElement.OpacityProperty, fade, System.Windows.Media.Animation.HandoffBehavior.SnapshotAndReplace);
    }

}
