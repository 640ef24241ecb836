/*
 * Builds two pages of the main window as StackPanels and places both in row 1, column 1 of the
 * root grid, where they overlap and are told apart only by visibility; the preferences page starts
 * collapsed, so the overview shows first. The overview page stacks three header texts, a no-game
 * panel, a plugin-removed panel and the dashboard, keeping each part in a field so later refresh
 * code can fill its text and switch its visibility. The preferences page holds a language row
 * whose button has a popup list, then passes the same panel to BuildAdditionalPreferences to
 * append more rows.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

internal sealed partial class MainWindow : Window
{
    /// <summary>
    /// The overview is the page that shows at start. RefreshOverviewText fills its texts and
    /// decides which of its panels is visible.
    /// </summary>
    private void BuildOverviewPage(Grid root)
    {
        overviewContent = new StackPanel { Margin = new Thickness(46, 26, 42, 24) };
        // All three header texts start empty, so the page shows nothing meaningful until its text
        // is written by refresh code.
        overviewStatusText = MakePageText("", 12, true, Color.FromRgb(132, 205, 167));
        overviewHeadlineText = MakePageText("", 24, true, Color.FromRgb(236, 235, 235));
        overviewHeadlineText.Margin = new Thickness(0, 8, 0, 4);
        overviewDetailText = MakePageText("", 12, false, Color.FromRgb(142, 139, 139));
        overviewDetailText.TextWrapping = TextWrapping.Wrap;
        overviewContent.Children.Add(overviewStatusText);
        overviewContent.Children.Add(overviewHeadlineText);
        overviewContent.Children.Add(overviewDetailText);

        // Both this panel and the plugin-removed panel start collapsed, and the dashboard does
        // too, so a freshly built page shows only the three header texts.
        overviewNoGamePanel = new StackPanel { Margin = new Thickness(0, 18, 0, 0), MaxWidth = 560, HorizontalAlignment = HorizontalAlignment.Left, Visibility = Visibility.Collapsed };
        overviewNoGameTitle = MakePageText("", 15, true, Color.FromRgb(224, 222, 222));
        overviewNoGameDescription = MakePageText("", 12, false, Color.FromRgb(142, 139, 139));
        overviewNoGameDescription.TextWrapping = TextWrapping.Wrap;
        overviewNoGameDescription.Margin = new Thickness(0, 8, 0, 16);
        overviewAddGameButton = CreatePageButton("", true);
        overviewAddGameButton.HorizontalAlignment = HorizontalAlignment.Left;
        overviewAddGameButton.Click += OnAddGame;
        overviewNoGamePanel.Children.Add(overviewNoGameTitle);
        overviewNoGamePanel.Children.Add(overviewNoGameDescription);
        overviewNoGamePanel.Children.Add(overviewAddGameButton);
        overviewContent.Children.Add(overviewNoGamePanel);

        // Nothing here makes this panel visible; RefreshOverviewDashboard switches it from
        // currentGameStatusKey on each refresh.
        overviewPluginRemovedPanel = new StackPanel { Margin = new Thickness(0, 20, 0, 0), MaxWidth = 620, HorizontalAlignment = HorizontalAlignment.Left, Visibility = Visibility.Collapsed };
        // The two dividers frame the three info rows, with the warning text and reinstall button
        // below the second one.
        overviewPluginRemovedPanel.Children.Add(CreateOverviewDivider());
        // Only the value TextBlocks come back from AddOverviewInfoRow and are kept in fields, so
        // the game version, plugin version and path can be written later. The label TextBlocks are
        // not returned, so these Turkish labels stay as given here.
        overviewGameVersionValue = AddOverviewInfoRow(overviewPluginRemovedPanel, "Oyun", "");
        overviewPluginVersionValue = AddOverviewInfoRow(overviewPluginRemovedPanel, "Eklenti", "");
        overviewPluginPathValue = AddOverviewInfoRow(overviewPluginRemovedPanel, "Konum", "");
        overviewPluginRemovedPanel.Children.Add(CreateOverviewDivider());
        overviewPluginWarningText = MakePageText("", 11, false, Color.FromRgb(229, 184, 92));
        overviewPluginWarningText.TextWrapping = TextWrapping.Wrap;
        overviewPluginWarningText.Margin = new Thickness(0, 2, 0, 12);
        overviewPluginRemovedPanel.Children.Add(overviewPluginWarningText);
        overviewReinstallButton = CreatePageButton("", true);
        overviewReinstallButton.HorizontalAlignment = HorizontalAlignment.Left;
        // The reinstall button reuses the installation page's install handler rather than one of
        // its own.
        overviewReinstallButton.Click += OnInstallFromInstallationPage;
        overviewPluginRemovedPanel.Children.Add(overviewReinstallButton);
        overviewContent.Children.Add(overviewPluginRemovedPanel);

        // BuildOverviewDashboard also assigns the plugin-folder and versions buttons, the stat and
        // category TextBlocks and the category bars. RefreshOverviewDashboard returns early while
        // overviewDashboard is null, so a refresh before this line does nothing instead of reading
        // those fields.
        overviewDashboard = BuildOverviewDashboard();
        overviewContent.Children.Add(overviewDashboard);
        Grid.SetRow(overviewContent, 1);
        Grid.SetColumn(overviewContent, 1);
        root.Children.Add(overviewContent);
    }

    /// <summary>
    /// UpdateLocalizedText writes the texts of the language part; BuildAdditionalPreferences adds
    /// the window and motion parts below it.
    /// </summary>
    private void BuildPreferencesPage(Grid root)
    {
        // Collapsed at build so it does not cover the overview page, which sits in the same grid
        // cell.
        preferencesContent = new StackPanel { Margin = new Thickness(46, 26, 42, 24), Visibility = Visibility.Collapsed };
        preferencesTitle = MakePageText("", 19, true, Color.FromRgb(236, 235, 235));
        preferencesSubtitle = MakePageText("", 12, false, Color.FromRgb(142, 139, 139));
        preferencesSubtitle.Margin = new Thickness(0, 5, 0, 0);
        languageSectionTitle = CreatePreferenceSectionTitle();
        preferencesContent.Children.Add(preferencesTitle);
        preferencesContent.Children.Add(preferencesSubtitle);
        preferencesContent.Children.Add(languageSectionTitle);
        preferencesContent.Children.Add(CreatePreferenceDivider(0, 0, 0, 0));

        // The star column lets the label stack take the remaining width, while the Auto column
        // sizes to the 260-wide language button on the right.
        Grid languageRow = new Grid { Height = 58 };
        languageRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        languageRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        languageOptionTitle = CreatePreferenceLabel();
        languageOptionDescription = CreatePreferenceDescription();
        StackPanel labels = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        labels.Children.Add(languageOptionTitle);
        labels.Children.Add(languageOptionDescription);
        languageRow.Children.Add(labels);

        // The button's content is a small grid: the selected language name fills the star column
        // and is trimmed with an ellipsis when too long, and the glyph sits in the Auto column at
        // the right edge.
        Grid buttonContent = new Grid();
        buttonContent.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        buttonContent.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        languageButtonText = MakePageText("", 12, false, Color.FromRgb(231, 229, 229));
        languageButtonText.VerticalAlignment = VerticalAlignment.Center;
        languageButtonText.TextTrimming = TextTrimming.CharacterEllipsis;
        languageButtonText.Margin = new Thickness(10, 0, 8, 0);
        buttonContent.Children.Add(languageButtonText);
        TextBlock chevron = new TextBlock { Text = "\uE70D", FontFamily = new FontFamily("Segoe MDL2 Assets"), FontSize = 10, Foreground = new SolidColorBrush(Color.FromRgb(190, 187, 187)), VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 10, 0) };
        Grid.SetColumn(chevron, 1);
        buttonContent.Children.Add(chevron);
        // FocusVisualStyle is set to null so keyboard focus draws no default focus rectangle over
        // the custom template.
        languageButton = new Button
        {
            Width = 260,
            Height = 32,
            VerticalAlignment = VerticalAlignment.Center,
            Cursor = System.Windows.Input.Cursors.Hand,
            FocusVisualStyle = null,
            Template = CreateLanguageButtonTemplate(),
            Content = buttonContent
        };
        languageButton.Click += OnLanguageButtonClick;
        Grid.SetColumn(languageButton, 1);
        languageRow.Children.Add(languageButton);

        // ItemsSource is languageOptions, which needs at least one entry, because its first item
        // is selected below by index.
        languageList = new ListBox
        {
            Width = 258,
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            Template = CreateLanguageListTemplate(),
            ItemContainerStyle = CreateLanguageItemContainerStyle(),
            ItemTemplate = CreateLanguageItemTemplate(),
            ItemsSource = languageOptions
        };
        // The Thumb style is added to the list's own resources under its type as key, so it
        // applies implicitly to the scroll bar thumb inside this list and to no Thumb outside it.
        Style thumbStyle = new Style(typeof(Thumb));
        thumbStyle.Setters.Add(new Setter(Control.TemplateProperty, CreateLanguageThumbTemplate()));
        languageList.Resources.Add(typeof(Thumb), thumbStyle);
        // The Windows default is selected before the handler is attached, so building the page
        // does not count as a choice.
        languageList.SelectedItem = languageOptions[0];
        languageList.Loaded += OnLanguageListLoaded;
        languageList.SelectionChanged += OnLanguageSelected;
        // StaysOpen keeps the popup open until OnWindowMouseDown, OnLanguageSelected or a row
        // click closes it. It stays outside the window's tree, so clicks inside it, such as on
        // its scroll bar, don't reach OnWindowMouseDown.
        languagePopup = new Popup
        {
            PlacementTarget = languageButton,
            Placement = PlacementMode.Bottom,
            VerticalOffset = 4,
            StaysOpen = true,
            AllowsTransparency = true,
            PopupAnimation = reduceMotion ? PopupAnimation.None : PopupAnimation.Fade,
            Child = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(24, 23, 23)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(58, 56, 56)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(4),
                Child = languageList
            }
        };
        preferencesContent.Children.Add(languageRow);
        preferencesContent.Children.Add(CreatePreferenceDivider(0, 0, 0, 0));

        BuildAdditionalPreferences(preferencesContent);
        // Set to the same row and column as overviewContent; whichever of the two is visible is
        // the page the user sees.
        Grid.SetRow(preferencesContent, 1);
        Grid.SetColumn(preferencesContent, 1);
        root.Children.Add(preferencesContent);
    }
}
