/*
 * Builds the dark look of a language picker in code, using FrameworkElementFactory instead of
 * markup, and holds a table of translated UI labels keyed by a two-letter language code. The item
 * style, list template, scroll-thumb template and button template are returned to the caller,
 * while ApplyDarkLanguageSelectorTemplate puts a whole new template on a ComboBox passed in.
 * Templates name their inner elements, such as "ItemSurface" or "ComboChrome", so that triggers in
 * the same template can restyle those elements with a TargetName. The item style shares the
 * languagePopup field with the rest of the window: releasing the mouse on an item closes that
 * popup. FindFirstVisualChild lets callers reach parts of these trees once WPF has applied the
 * templates. GetStrings returns fifteen labels in a fixed order for each language and falls back
 * to English for any code it does not list.
 */
using System;
using System.Net.NetworkInformation;
using System.Web.Script.Serialization;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Shell;
using System.Windows.Threading;
using System.Diagnostics.CodeAnalysis;
using System.Media;
using System.IO.Compression;
using Microsoft.Win32;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using SpecialFolder = System.Environment.SpecialFolder;
using DataFormats = System.Windows.DataFormats;
using Point = System.Windows.Point;

    internal sealed partial class MainWindow : Window
    {
        /// <summary>
        /// Returns a new ListBoxItem style on each call. Rows are 28 units tall with no padding or
        /// border and a transparent background. The custom template draws a rounded surface with a
        /// check-mark column on the left and the item content filling the rest. The check shows
        /// only on the selected item, and the surface darkens while the mouse is over the row.
        /// </summary>
        private Style CreateLanguageItemContainerStyle()
        {
            Style style = new Style(typeof(ListBoxItem));
            // The row height is fixed, so a long name cannot make a row taller. If these rows sit
            // in the list from CreateLanguageListTemplate, whose viewer is capped at 326 units,
            // about 11 rows fit (326 / 28 ≈ 11.6) before the vertical bar appears.
            style.Setters.Add(new Setter(FrameworkElement.HeightProperty, 28.0));
            style.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(0.0)));
            style.Setters.Add(new Setter(Control.BackgroundProperty, Brushes.Transparent));
            style.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0.0)));
            style.Setters.Add(new Setter(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch));
            style.Setters.Add(new Setter(Control.VerticalContentAlignmentProperty, VerticalAlignment.Center));
            // Releasing the left mouse button on any row closes the language popup. This fires
            // even when the row is already selected, so picking the current language still
            // dismisses the list.
            style.Setters.Add(new EventSetter(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler(delegate
            {
                // BeginInvoke queues the close to run after the current mouse event has finished.
                // Selection handling for the same click therefore completes before the popup's
                // IsOpen changes.
                Dispatcher.BeginInvoke(new Action(delegate
                {
                    // The field may still be null when a row is clicked, for example if the style
                    // is in use before the popup is assigned. In that case the close is skipped
                    // instead of throwing.
                    if (languagePopup != null)
                    {
                        languagePopup.IsOpen = false;
                    }
                }));
            })));
            // The root Border is named "ItemSurface" so the hover trigger below can change its
            // background by name.
            ControlTemplate template = new ControlTemplate(typeof(ListBoxItem));
            FrameworkElementFactory surface = new FrameworkElementFactory(typeof(Border), "ItemSurface");
            surface.SetValue(Border.BackgroundProperty, Brushes.Transparent);
            surface.SetValue(Border.CornerRadiusProperty, new CornerRadius(3.0));
            FrameworkElementFactory layout = new FrameworkElementFactory(typeof(DockPanel));
            layout.SetValue(DockPanel.LastChildFillProperty, true);
            // The check mark is named "SelectedCheck" so the IsSelected trigger can make it
            // visible. It starts Collapsed rather than Hidden, so unselected rows reserve no
            // 24-unit column: their content starts 24 units further left than on the selected row.
            FrameworkElementFactory check = new FrameworkElementFactory(typeof(TextBlock), "SelectedCheck");
            check.SetValue(TextBlock.TextProperty, "\u2713");
            check.SetValue(TextBlock.ForegroundProperty, new SolidColorBrush(Color.FromRgb(185, 105, 255)));
            check.SetValue(TextBlock.FontFamilyProperty, new FontFamily("Segoe UI Semibold"));
            check.SetValue(TextBlock.FontSizeProperty, 13.0);
            check.SetValue(FrameworkElement.WidthProperty, 24.0);
            check.SetValue(TextBlock.TextAlignmentProperty, TextAlignment.Center);
            check.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            check.SetValue(UIElement.VisibilityProperty, Visibility.Collapsed);
            // The check is docked left and LastChildFill is true, so the presenter appended next
            // takes all the remaining width.
            check.SetValue(DockPanel.DockProperty, Dock.Left);
            layout.AppendChild(check);
            FrameworkElementFactory presenter = new FrameworkElementFactory(typeof(ContentPresenter));
            presenter.SetValue(FrameworkElement.MarginProperty, new Thickness(3.0, 0.0, 8.0, 0.0));
            presenter.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            presenter.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Stretch);
            // The presenter forwards the item's Content and ContentTemplate through template
            // bindings, so any ItemTemplate set on the list still decides how each entry looks.
            presenter.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(ContentControl.ContentProperty));
            presenter.SetValue(ContentPresenter.ContentTemplateProperty, new TemplateBindingExtension(ContentControl.ContentTemplateProperty));
            layout.AppendChild(presenter);
            surface.AppendChild(layout);
            template.VisualTree = surface;
            // This trigger shows the check mark while the row is selected. The hover trigger
            // changes a different element's property, so the two never compete and both can be
            // active at once.
            Trigger selected = new Trigger
            {
                Property = ListBoxItem.IsSelectedProperty,
                Value = true
            };
            selected.Setters.Add(new Setter(UIElement.VisibilityProperty, Visibility.Visible, "SelectedCheck"));
            template.Triggers.Add(selected);
            Trigger hover = new Trigger
            {
                Property = UIElement.IsMouseOverProperty,
                Value = true
            };
            hover.Setters.Add(new Setter(Border.BackgroundProperty, new SolidColorBrush(Color.FromRgb(52, 50, 50)), "ItemSurface"));
            template.Triggers.Add(hover);
            style.Setters.Add(new Setter(Control.TemplateProperty, template));
            return style;
        }

        /// <summary>
        /// Returns a ListBox template that is a transparent border holding one scroll viewer. The
        /// viewer is capped at 326 units tall and shows a vertical bar only when the items need
        /// more height. Horizontal scrolling is disabled, so items are measured to the viewer's
        /// width instead of scrolling sideways.
        /// </summary>
        private static ControlTemplate CreateLanguageListTemplate()
        {
            ControlTemplate template = new ControlTemplate(typeof(ListBox));
            FrameworkElementFactory border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, Brushes.Transparent);
            FrameworkElementFactory scrollViewer = new FrameworkElementFactory(typeof(ScrollViewer), "PART_ScrollViewer");
            scrollViewer.SetValue(UIElement.FocusableProperty, false);
            scrollViewer.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Auto);
            scrollViewer.SetValue(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Disabled);
            // With CanContentScroll false the viewer scrolls by pixels rather than by whole items.
            // This also means the items panel does not virtualize, so every row is created.
            scrollViewer.SetValue(ScrollViewer.CanContentScrollProperty, false);
            scrollViewer.SetValue(UIElement.ClipToBoundsProperty, true);
            scrollViewer.SetValue(FrameworkElement.MaxHeightProperty, 326.0);
            // The ItemsPresenter marks where the ListBox places its generated item containers.
            scrollViewer.AppendChild(new FrameworkElementFactory(typeof(ItemsPresenter)));
            border.AppendChild(scrollViewer);
            template.VisualTree = border;
            return template;
        }

        /// <summary>
        /// Returns the first descendant of type T in a depth-first, pre-order walk of the visual
        /// tree. It returns null for a null parent and when nothing matches. Only realized visuals
        /// are searched, so parts created by a template appear only after that template has been
        /// applied. Recursion depth equals the depth of the tree.
        /// </summary>
        private static T FindFirstVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            if (parent == null)
            {
                return null;
            }
            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                // The `as` cast compiles because T is constrained to DependencyObject, a reference
                // type. A child of another type gives null here and the search goes on into that
                // child.
                T match = child as T;
                if (match != null)
                {
                    return match;
                }
                // The walk goes down into this child before trying the next sibling. A match deep
                // under the first child therefore wins over a direct match on a later sibling. For
                // example, in Border → [Grid → ScrollViewer, ScrollViewer], the ScrollViewer
                // inside the Grid is returned.
                match = FindFirstVisualChild<T>(child);
                if (match != null)
                {
                    return match;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns a Thumb template for a scroll bar: a grey bar with rounded corners and a 1-unit
        /// gap top and bottom, purple while the mouse is over it and a brighter purple while it is
        /// dragged.
        /// </summary>
        private static ControlTemplate CreateLanguageThumbTemplate()
        {
            ControlTemplate template = new ControlTemplate(typeof(Thumb));
            FrameworkElementFactory surface = new FrameworkElementFactory(typeof(Border), "ThumbSurface");
            surface.SetValue(Border.BackgroundProperty, new SolidColorBrush(Color.FromRgb(99, 96, 99)));
            surface.SetValue(Border.CornerRadiusProperty, new CornerRadius(4.0));
            surface.SetValue(FrameworkElement.MarginProperty, new Thickness(0.0, 1.0, 0.0, 1.0));
            template.VisualTree = surface;
            Trigger hover = new Trigger
            {
                Property = UIElement.IsMouseOverProperty,
                Value = true
            };
            hover.Setters.Add(new Setter(Border.BackgroundProperty, new SolidColorBrush(Color.FromRgb(164, 93, 214)), "ThumbSurface"));
            template.Triggers.Add(hover);
            // The dragging trigger is added after the hover trigger. While both are true, which is
            // the usual case during a drag, the later trigger's background wins, so the dragging
            // colour shows.
            Trigger dragging = new Trigger
            {
                Property = Thumb.IsDraggingProperty,
                Value = true
            };
            dragging.Setters.Add(new Setter(Border.BackgroundProperty, new SolidColorBrush(Color.FromRgb(185, 115, 235)), "ThumbSurface"));
            template.Triggers.Add(dragging);
            return template;
        }

        /// <summary>
        /// Returns a Button template: a dark rounded surface with a 1-unit border whose content
        /// stretches to fill it. The background lightens on hover. Its colours match the chrome in
        /// ApplyDarkLanguageSelectorTemplate, so the button and the combo look alike.
        /// </summary>
        private static ControlTemplate CreateLanguageButtonTemplate()
        {
            ControlTemplate template = new ControlTemplate(typeof(Button));
            FrameworkElementFactory surface = new FrameworkElementFactory(typeof(Border), "LanguageButtonSurface");
            surface.SetValue(Border.BackgroundProperty, new SolidColorBrush(Color.FromRgb(31, 30, 30)));
            surface.SetValue(Border.BorderBrushProperty, new SolidColorBrush(Color.FromRgb(58, 56, 56)));
            surface.SetValue(Border.BorderThicknessProperty, new Thickness(1.0));
            surface.SetValue(Border.CornerRadiusProperty, new CornerRadius(4.0));
            FrameworkElementFactory presenter = new FrameworkElementFactory(typeof(ContentPresenter));
            // Only Content is template-bound, so the button shows whatever element or text is
            // assigned to its Content property.
            presenter.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(ContentControl.ContentProperty));
            presenter.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Stretch);
            presenter.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Stretch);
            surface.AppendChild(presenter);
            template.VisualTree = surface;
            Trigger hover = new Trigger
            {
                Property = UIElement.IsMouseOverProperty,
                Value = true
            };
            hover.Setters.Add(new Setter(Border.BackgroundProperty, new SolidColorBrush(Color.FromRgb(40, 39, 40)), "LanguageButtonSurface"));
            template.Triggers.Add(hover);
            return template;
        }

        /// <summary>
        /// Returns a new array of fifteen translated labels on each call, so callers may change it
        /// freely. The meaning comes from position and is the same in every case: 0 Audio, 1 Game,
        /// 2 App, 3 Overview, 4 Sound banks, 5 Trucks, 6 Fine tuning, 7 Live, 8 Installations, 9
        /// Preferences, 10 About, 11 the note that appearance settings do not affect the plugin, 12
        /// Language, 13 the hint that the Windows language is used when none is chosen, 14 Windows
        /// default. A new label must be added at the same index in every case.
        /// </summary>
        private static string[] GetStrings(string code)
        {
            // Matching is exact and case-sensitive on the bare code. "DE", "de-DE" and a null code
            // all reach the default case and get English; a null code does not throw.
            switch (code)
            {
                case "tr":
                    return new string[15] { "Ses", "Oyun", "Uygulama", "Genel bakış", "Ses bankaları", "Kamyonlar", "İnce ayar", "Canlı", "Kurulumlar", "Tercihler", "Hakkında", "MIVORIA Manager'ın görünümü. Bu ayarlar eklentiyi etkilemez.", "Dil", "Bir dil seçilmezse Windows dili kullanılır", "Windows varsayılanı" };
                case "de":
                    return new string[15]
                    {
                        "Audio",
                        "Spiel",
                        "App",
                        "Übersicht",
                        "Soundbanken",
                        "LKW",
                        "Feineinstellungen",
                        "Live",
                        "Installationen",
                        "Einstellungen",
                        "Über",
                        "Darstellung von MIVORIA Manager. Diese Einstellungen wirken sich nicht auf das Plugin aus.",
                        "Sprache",
                        "Wenn keine Sprache gewählt ist, wird die Windows-Sprache verwendet",
                        "Windows-Standard"
                    };
                case "fr":
                    return new string[15]
                    {
                        "Audio",
                        "Jeu",
                        "Application",
                        "Vue d’ensemble",
                        "Banques de sons",
                        "Camions",
                        "Réglages",
                        "En direct",
                        "Installations",
                        "Préférences",
                        "À propos",
                        "Apparence d’MIVORIA Manager. Ces paramètres n’affectent pas le plugin.",
                        "Langue",
                        "La langue de Windows est utilisée si aucune préférence n’est sélectionnée",
                        "Par défaut Windows"
                    };
                case "es":
                    return new string[15]
                    {
                        "Audio",
                        "Juego",
                        "Aplicación",
                        "Vista general",
                        "Bancos de sonido",
                        "Camiones",
                        "Ajustes",
                        "En directo",
                        "Instalaciones",
                        "Preferencias",
                        "Acerca de",
                        "Aspecto de MIVORIA Manager. Estos ajustes no afectan al plugin.",
                        "Idioma",
                        "Se usa el idioma de Windows si no se elige uno",
                        "Predeterminado de Windows"
                    };
                case "pl":
                    return new string[15]
                    {
                        "Dźwięk",
                        "Gra",
                        "Aplikacja",
                        "Przegląd",
                        "Banki dźwięków",
                        "Ciężarówki",
                        "Dostrajanie",
                        "Na żywo",
                        "Instalacje",
                        "Preferencje",
                        "Informacje",
                        "Wygląd MIVORIA Manager. Te ustawienia nie wpływają na wtyczkę.",
                        "Język",
                        "Jeśli nie wybierzesz języka, używany jest język Windows",
                        "Domyślne ustawienie Windows"
                    };
                case "sv":
                    return new string[15]
                    {
                        "Ljud",
                        "Spel",
                        "App",
                        "Översikt",
                        "Ljudbanker",
                        "Lastbilar",
                        "Finjustering",
                        "Live",
                        "Installationer",
                        "Inställningar",
                        "Om",
                        "Utseendet för MIVORIA Manager. Dessa inställningar påverkar inte pluginet.",
                        "Språk",
                        "Windows-språket används om inget språk väljs",
                        "Windows-standard"
                    };
                // Arabic text is returned in the same slot order as the other languages. This
                // method only supplies strings and sets no right-to-left flow direction.
                case "ar":
                    return new string[15]
                    {
                        "الصوت",
                        "اللعبة",
                        "التطبيق",
                        "نظرة عامة",
                        "بنوك الصوت",
                        "الشاحنات",
                        "ضبط دقيق",
                        "مباشر",
                        "التثبيتات",
                        "التفضيلات",
                        "حول",
                        "مظهر MIVORIA Manager. لا تؤثر هذه الإعدادات في المكوّن الإضافي.",
                        "اللغة",
                        "تُستخدم لغة Windows إذا لم يتم اختيار لغة",
                        "إعداد Windows الافتراضي"
                    };
                case "nl":
                    return new string[15]
                    {
                        "Audio",
                        "Spel",
                        "App",
                        "Overzicht",
                        "Geluidenbanken",
                        "Vrachtwagens",
                        "Fijnafstelling",
                        "Live",
                        "Installaties",
                        "Voorkeuren",
                        "Over",
                        "De weergave van MIVORIA Manager. Deze instellingen zijn niet van invloed op de plugin.",
                        "Taal",
                        "De Windows-taal wordt gebruikt als je geen taal kiest",
                        "Windows-standaard"
                    };
                case "it":
                    return new string[15]
                    {
                        "Audio",
                        "Gioco",
                        "App",
                        "Panoramica",
                        "Banchi audio",
                        "Camion",
                        "Regolazione",
                        "In diretta",
                        "Installazioni",
                        "Preferenze",
                        "Informazioni",
                        "Aspetto di MIVORIA Manager. Queste impostazioni non influiscono sul plugin.",
                        "Lingua",
                        "Se non scegli una lingua, viene usata quella di Windows",
                        "Predefinito Windows"
                    };
                case "pt":
                    return new string[15]
                    {
                        "Áudio",
                        "Jogo",
                        "Aplicação",
                        "Visão geral",
                        "Bancos de sons",
                        "Camiões",
                        "Ajustes",
                        "Em direto",
                        "Instalações",
                        "Preferências",
                        "Acerca",
                        "Aspeto do MIVORIA Manager. Estas definições não afetam o plugin.",
                        "Idioma",
                        "O idioma do Windows é usado se não escolheres um idioma",
                        "Predefinição do Windows"
                    };
                case "da":
                    return new string[15]
                    {
                        "Lyd",
                        "Spil",
                        "App",
                        "Oversigt",
                        "Lydbanker",
                        "Lastbiler",
                        "Finjustering",
                        "Live",
                        "Installationer",
                        "Præferencer",
                        "Om",
                        "Udseendet af MIVORIA Manager. Disse indstillinger påvirker ikke pluginet.",
                        "Sprog",
                        "Windows-sproget bruges, hvis du ikke vælger et sprog",
                        "Windows-standard"
                    };
                // Only "nb" selects these Norwegian labels. A plain "no" or "nn" code does not
                // match any case and gets the English default.
                case "nb":
                    return new string[15]
                    {
                        "Lyd",
                        "Spill",
                        "App",
                        "Oversikt",
                        "Lydbanker",
                        "Lastebiler",
                        "Finjustering",
                        "Direkte",
                        "Installasjoner",
                        "Innstillinger",
                        "Om",
                        "Utseendet til MIVORIA Manager. Disse innstillingene påvirker ikke programtillegget.",
                        "Språk",
                        "Windows-språket brukes hvis du ikke velger et språk",
                        "Windows-standard"
                    };
                case "fi":
                    return new string[15]
                    {
                        "Ääni",
                        "Peli",
                        "Sovellus",
                        "Yleiskatsaus",
                        "Äänipankit",
                        "Kuorma-autot",
                        "Hienosäätö",
                        "Live",
                        "Asennukset",
                        "Asetukset",
                        "Tietoja",
                        "MIVORIA Managerin ulkoasu. Nämä asetukset eivät vaikuta lisäosaan.",
                        "Kieli",
                        "Windowsin kieltä käytetään, jos et valitse kieltä",
                        "Windowsin oletus"
                    };
                case "cs":
                    return new string[15]
                    {
                        "Zvuk",
                        "Hra",
                        "Aplikace",
                        "Přehled",
                        "Zvukové banky",
                        "Nákladní vozy",
                        "Jemné nastavení",
                        "Živě",
                        "Instalace",
                        "Předvolby",
                        "O aplikaci",
                        "Vzhled MIVORIA Manager. Toto nastavení neovlivňuje plugin.",
                        "Jazyk",
                        "Pokud jazyk nevyberete, použije se jazyk Windows",
                        "Výchozí Windows"
                    };
                case "ro":
                    return new string[15]
                    {
                        "Audio",
                        "Joc",
                        "Aplicație",
                        "Prezentare generală",
                        "Bănci de sunete",
                        "Camioane",
                        "Reglaje fine",
                        "Live",
                        "Instalări",
                        "Preferințe",
                        "Despre",
                        "Aspectul MIVORIA Manager. Aceste setări nu afectează pluginul.",
                        "Limbă",
                        "Dacă nu alegi o limbă, se folosește limba Windows",
                        "Implicit Windows"
                    };
                case "el":
                    return new string[15]
                    {
                        "Ήχος",
                        "Παιχνίδι",
                        "Εφαρμογή",
                        "Επισκόπηση",
                        "Τράπεζες ήχων",
                        "Φορτηγά",
                        "Λεπτομερής ρύθμιση",
                        "Ζωντανά",
                        "Εγκαταστάσεις",
                        "Προτιμήσεις",
                        "Πληροφορίες",
                        "Εμφάνιση του MIVORIA Manager. Αυτές οι ρυθμίσεις δεν επηρεάζουν το πρόσθετο.",
                        "Γλώσσα",
                        "Αν δεν επιλεγεί γλώσσα, χρησιμοποιείται η γλώσσα των Windows",
                        "Προεπιλογή Windows"
                    };
                case "hu":
                    return new string[15]
                    {
                        "Hang",
                        "Játék",
                        "Alkalmazás",
                        "Áttekintés",
                        "Hangbankok",
                        "Teherautók",
                        "Finomhangolás",
                        "Élő",
                        "Telepítések",
                        "Beállítások",
                        "Névjegy",
                        "Az MIVORIA Manager megjelenése. Ezek a beállítások nem érintik a bővítményt.",
                        "Nyelv",
                        "Ha nem választasz nyelvet, a Windows nyelve lesz használva",
                        "Windows-alapértelmezés"
                    };
                // "uk" is the two-letter code for Ukrainian, and this case returns Ukrainian
                // labels. An English locale does not produce this code.
                case "uk":
                    return new string[15]
                    {
                        "Звук",
                        "Гра",
                        "Застосунок",
                        "Огляд",
                        "Банки звуків",
                        "Вантажівки",
                        "Точне налаштування",
                        "Наживо",
                        "Інсталяції",
                        "Налаштування",
                        "Про програму",
                        "Вигляд MIVORIA Manager. Ці налаштування не впливають на плагін.",
                        "Мова",
                        "Якщо мову не вибрано, використовується мова Windows",
                        "За замовчуванням Windows"
                    };
                // Every unlisted, empty or null code ends here. The English array keeps the same
                // fifteen positions, so indexing by position works whatever the code.
                default:
                    return new string[15]
                    {
                        "Audio",
                        "Game",
                        "App",
                        "Overview",
                        "Sound banks",
                        "Trucks",
                        "Fine tuning",
                        "Live",
                        "Installations",
                        "Preferences",
                        "About",
                        "Customize MIVORIA Manager's appearance. These settings do not affect the plugin.",
                        "Language",
                        "Uses the Windows language if no preference is selected",
                        "Windows default"
                    };
            }
        }

        /// <summary>
        /// Replaces the given combo's template with a single-cell grid. The grid layers a rounded
        /// chrome border, a presenter showing the selected item's NativeName, a 24-unit toggle at
        /// the right edge and the drop-down popup. Both the toggle and the popup are bound two-way
        /// to the combo's IsDropDownOpen, so opening or closing from any of them updates the other
        /// two. Items need a NativeName property; otherwise the selected text area stays empty.
        /// </summary>
        private static void ApplyDarkLanguageSelectorTemplate(ComboBox combo)
        {
            ControlTemplate template = new ControlTemplate(typeof(ComboBox));
            // The grid has no rows or columns, so its children overlap in one cell. The order of
            // AppendChild sets the stacking: the chrome is at the bottom, the name is above it and
            // the toggle sits on top at the right edge.
            FrameworkElementFactory grid = new FrameworkElementFactory(typeof(Grid));
            FrameworkElementFactory chrome = new FrameworkElementFactory(typeof(Border), "ComboChrome");
            chrome.SetValue(Border.BackgroundProperty, new SolidColorBrush(Color.FromRgb(31, 30, 30)));
            chrome.SetValue(Border.BorderBrushProperty, new SolidColorBrush(Color.FromRgb(58, 56, 56)));
            chrome.SetValue(Border.BorderThicknessProperty, new Thickness(1.0));
            chrome.SetValue(Border.CornerRadiusProperty, new CornerRadius(4.0));
            grid.AppendChild(chrome);
            // The toggle gets its own minimal template, a transparent border around a presenter,
            // so only its arrow glyph shows, with no default button chrome.
            ControlTemplate toggleTemplate = new ControlTemplate(typeof(ToggleButton));
            FrameworkElementFactory toggleSurface = new FrameworkElementFactory(typeof(Border));
            toggleSurface.SetValue(Border.BackgroundProperty, Brushes.Transparent);
            FrameworkElementFactory togglePresenter = new FrameworkElementFactory(typeof(ContentPresenter));
            togglePresenter.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Stretch);
            togglePresenter.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Stretch);
            toggleSurface.AppendChild(togglePresenter);
            toggleTemplate.VisualTree = toggleSurface;
            FrameworkElementFactory selectedName = new FrameworkElementFactory(typeof(ContentPresenter));
            // The binding reads SelectedItem.NativeName through the templated parent. When nothing
            // is selected, SelectedItem is null and the presenter shows nothing.
            selectedName.SetBinding(ContentPresenter.ContentProperty, new Binding("SelectedItem.NativeName")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent)
            });
            // The 28-unit right margin keeps the name clear of the 24-unit toggle, leaving a
            // 4-unit gap.
            selectedName.SetValue(FrameworkElement.MarginProperty, new Thickness(8.0, 0.0, 28.0, 0.0));
            selectedName.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            selectedName.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Left);
            grid.AppendChild(selectedName);
            FrameworkElementFactory dropDownToggle = new FrameworkElementFactory(typeof(ToggleButton), "DropDownToggle");
            dropDownToggle.SetValue(Control.BackgroundProperty, Brushes.Transparent);
            dropDownToggle.SetValue(Control.BorderThicknessProperty, new Thickness(0.0));
            // The toggle cannot take keyboard focus, so focus stays on the combo. The
            // keyboard-focus trigger below then still sees focus within the combo.
            dropDownToggle.SetValue(UIElement.FocusableProperty, false);
            dropDownToggle.SetValue(FrameworkElement.WidthProperty, 24.0);
            dropDownToggle.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Right);
            dropDownToggle.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Stretch);
            dropDownToggle.SetValue(Control.ForegroundProperty, new SolidColorBrush(Color.FromRgb(190, 187, 187)));
            dropDownToggle.SetValue(Control.FontFamilyProperty, new FontFamily("Segoe UI"));
            dropDownToggle.SetValue(Control.FontSizeProperty, 13.0);
            dropDownToggle.SetValue(ContentControl.ContentProperty, "⌄");
            dropDownToggle.SetValue(Control.TemplateProperty, toggleTemplate);
            // With the two-way binding, checking the toggle sets IsDropDownOpen to true and opens
            // the popup through its own binding. When the combo closes the drop-down, the toggle
            // unchecks.
            dropDownToggle.SetBinding(ToggleButton.IsCheckedProperty, new Binding("IsDropDownOpen")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent),
                Mode = BindingMode.TwoWay
            });
            grid.AppendChild(dropDownToggle);
            // The name PART_Popup is the drop-down part that ComboBox looks for in its template.
            FrameworkElementFactory popup = new FrameworkElementFactory(typeof(Popup), "PART_Popup");
            popup.SetValue(Popup.PlacementProperty, PlacementMode.Bottom);
            // AllowsTransparency must be true for the fade animation to play and for the rounded
            // corners of the border inside to show without a square backdrop.
            popup.SetValue(Popup.AllowsTransparencyProperty, true);
            // With StaysOpen true the popup does not close itself on an outside click. It closes
            // only when IsDropDownOpen turns false, set by the combo or by the toggle.
            popup.SetValue(Popup.StaysOpenProperty, true);
            popup.SetValue(Popup.PopupAnimationProperty, PopupAnimation.Fade);
            popup.SetBinding(Popup.IsOpenProperty, new Binding("IsDropDownOpen")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent),
                Mode = BindingMode.TwoWay
            });
            // PlacementTarget is bound to the combo itself, so Bottom placement puts the list
            // directly under the whole control and lines up its left edge.
            popup.SetBinding(Popup.PlacementTargetProperty, new Binding
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent)
            });
            FrameworkElementFactory popupBorder = new FrameworkElementFactory(typeof(Border));
            popupBorder.SetValue(Border.BackgroundProperty, new SolidColorBrush(Color.FromRgb(24, 23, 23)));
            popupBorder.SetValue(Border.BorderBrushProperty, new SolidColorBrush(Color.FromRgb(58, 56, 56)));
            popupBorder.SetValue(Border.BorderThicknessProperty, new Thickness(1.0));
            popupBorder.SetValue(Border.CornerRadiusProperty, new CornerRadius(4.0));
            // The drop-down is at least 230 units wide even when the combo is narrower, so long
            // native names keep room.
            popupBorder.SetValue(FrameworkElement.MinWidthProperty, 230.0);
            FrameworkElementFactory popupScroll = new FrameworkElementFactory(typeof(ScrollViewer));
            popupScroll.SetValue(FrameworkElement.MaxHeightProperty, 350.0);
            popupScroll.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Auto);
            popupScroll.SetValue(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Disabled);
            // This viewer scrolls by item because CanContentScroll is true, unlike the pixel
            // scrolling in CreateLanguageListTemplate. It shows a vertical bar once the items need
            // more than 350 units.
            popupScroll.SetValue(ScrollViewer.CanContentScrollProperty, true);
            popupScroll.AppendChild(new FrameworkElementFactory(typeof(ItemsPresenter)));
            popupBorder.AppendChild(popupScroll);
            popup.AppendChild(popupBorder);
            grid.AppendChild(popup);
            template.VisualTree = grid;
            // Hover and keyboard focus each brighten the chrome's border to the same colour, so
            // the border stays lit while either condition holds.
            Trigger hover = new Trigger
            {
                Property = UIElement.IsMouseOverProperty,
                Value = true
            };
            hover.Setters.Add(new Setter(Border.BorderBrushProperty, new SolidColorBrush(Color.FromRgb(82, 78, 82)), "ComboChrome"));
            template.Triggers.Add(hover);
            Trigger focus = new Trigger
            {
                Property = UIElement.IsKeyboardFocusWithinProperty,
                Value = true
            };
            focus.Setters.Add(new Setter(Border.BorderBrushProperty, new SolidColorBrush(Color.FromRgb(82, 78, 82)), "ComboChrome"));
            template.Triggers.Add(focus);
            // Assigning Template replaces any template the combo had. The new visual tree is built
            // only when WPF applies the template, so FindFirstVisualChild finds none of these
            // parts before then.
            combo.Template = template;
        }
    }
