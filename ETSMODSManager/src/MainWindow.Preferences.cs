/*
 * Builds the "window" and "motion" preference sections in code and keeps their visuals in step
 * with three settings: window material, compact sidebar and reduced motion.
 * BuildAdditionalPreferences creates the labels, a five-segment material picker and two toggle
 * switches. It wires them to SetWindowMaterial, SetCompactSidebar and SetReduceMotion, then
 * appends every row to the host panel. Control templates built with FrameworkElementFactory give
 * the switches named parts, which ApplyPreferenceSwitchVisual looks up and animates. Each
 * animation helper here reads the shared reduceMotion flag and either snaps to its target value or
 * eases there over 135–190 ms, replacing any animation already running.
 */
using System;
using System.IO.Compression;
using System.Security;
using System.Runtime.Versioning;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Threading;
using Forms = System.Windows.Forms;
using Drawing = System.Drawing;


internal sealed partial class MainWindow : Window
{
    /// <summary>
    /// Appends rows to host in order: section title, divider, material row, divider,
    /// compact-sidebar row, divider, motion title, divider, reduce-motion row, divider. It then
    /// applies localization and the initial material.
    /// </summary>
    private void BuildAdditionalPreferences(StackPanel host)
    {
        // These blocks are kept in fields and are created with no Text set.
        windowSectionTitle = CreatePreferenceSectionTitle();
        materialTitle = CreatePreferenceLabel();
        materialDescription = CreatePreferenceDescription();
        compactTitle = CreatePreferenceLabel();
        compactDescription = CreatePreferenceDescription();
        motionSectionTitle = CreatePreferenceSectionTitle();
        reduceMotionTitle = CreatePreferenceLabel();
        reduceMotionDescription = CreatePreferenceDescription();

        host.Children.Add(windowSectionTitle);
        host.Children.Add(CreatePreferenceDivider(0, 0, 0, 0));

        // The star column takes the labels, and the Auto column sizes itself to the 334 px pill on
        // the right.
        Grid materialRow = new Grid { Height = 66 };
        materialRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        materialRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        StackPanel materialLabels = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        materialLabels.Children.Add(materialTitle);
        materialLabels.Children.Add(materialDescription);
        Grid.SetColumn(materialLabels, 0);
        materialRow.Children.Add(materialLabels);

        // Five star columns share 330 px, so each segment is 66 px wide. That matches the
        // selection frame's width and the 66 px step UpdateMaterialButtons uses to move it.
        Grid buttonGrid = new Grid
        {
            Width = 330,
            Height = 31,
            VerticalAlignment = VerticalAlignment.Center
        };

        for (int i = 0; i < 5; i++)
        {
            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        }

        // Added before the buttons and given no column, so it sits in column 0 under them and
        // moves only through its TranslateTransform. IsHitTestVisible false lets clicks pass to
        // the buttons beneath.
        materialSelectionFrame = new Border
        {
            Width = 66,
            Height = 27,
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
            Background = Brushes.Transparent,
            BorderBrush = new SolidColorBrush(Color.FromRgb(137, 63, 194)),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(4),
            IsHitTestVisible = false
        };

        materialSelectionTransform = new TranslateTransform();
        materialSelectionFrame.RenderTransform = materialSelectionTransform;
        buttonGrid.Children.Add(materialSelectionFrame);

        string[] labels = new string[] { "Otomatik", "Acrylic", "Mica", "Yerleşik", "Düz" };

        for (int i = 0; i < labels.Length; i++)
        {
            // A for loop shares one variable across iterations, so the handlers capture this copy.
            // Without it, every Click and hover handler would see the final value, 5.
            int index = i;
            // The label sets its own Foreground, so the button's Foreground does not color it;
            // UpdateMaterialButtons recolors this TextBlock directly. The glow starts at opacity
            // 0, so it stays invisible until a hover raises it.
            TextBlock label = new TextBlock
            {
                Text = labels[i],
                FontFamily = new FontFamily("Segoe UI"),
                FontSize = 11,
                FontWeight = FontWeights.SemiBold,
                Foreground = new SolidColorBrush(Color.FromRgb(170, 167, 167)),
                RenderTransformOrigin = new Point(0.5, 0.5),
                RenderTransform = new ScaleTransform(1, 1),
                Effect = new DropShadowEffect
                {
                    Color = Color.FromRgb(190, 112, 255),
                    BlurRadius = 8,
                    ShadowDepth = 0,
                    Opacity = 0
                }
            };
            // These three lists stay parallel: entry i belongs to the button in column i, and
            // AnimateMaterialText reads them by that index.
            materialButtonTexts.Add(label);
            materialTextScales.Add((ScaleTransform)label.RenderTransform);
            materialTextGlows.Add((DropShadowEffect)label.Effect);

            Button materialButton = new Button
            {
                Content = label,
                Height = 31,
                Padding = new Thickness(4, 0, 4, 0),
                FontFamily = new FontFamily("Segoe UI"),
                FontSize = 11,
                FontWeight = FontWeights.SemiBold,
                Foreground = new SolidColorBrush(Color.FromRgb(170, 167, 167)),
                Background = Brushes.Transparent,
                BorderBrush = Brushes.Transparent,
                BorderThickness = new Thickness(0),
                FocusVisualStyle = null,
                Cursor = Cursors.Hand,
                Tag = index,
                Template = CreateMaterialButtonTemplate()
            };

            // Only Click changes the setting; MouseEnter and MouseLeave just animate the label's
            // scale and glow.
            materialButton.Click += delegate
            {
                SetWindowMaterial(index);
            };

            materialButton.MouseEnter += delegate
            {
                AnimateMaterialText(index, true);
            };

            materialButton.MouseLeave += delegate
            {
                AnimateMaterialText(index, false);
            };

            materialButtonList.Add(materialButton);
            Grid.SetColumn(materialButton, index);
            buttonGrid.Children.Add(materialButton);
        }

        // UpdateMaterialButtons returns early while this array is null, so calls made before this
        // point leave the picker untouched.
        materialButtons = materialButtonList.ToArray();

        // 330 px grid + 1 px padding per side + 1 px border per side = 334 px wide; 31 + 2 + 2 =
        // 35 px tall.
        Border materialPill = new Border
        {
            Width = 334,
            Height = 35,
            Padding = new Thickness(1),
            Background = new SolidColorBrush(Color.FromRgb(28, 27, 27)),
            BorderBrush = new SolidColorBrush(Color.FromRgb(54, 52, 52)),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(6),
            HorizontalAlignment = HorizontalAlignment.Right,
            Child = buttonGrid
        };
        Grid.SetColumn(materialPill, 1);
        materialRow.Children.Add(materialPill);
        host.Children.Add(materialRow);

        host.Children.Add(CreatePreferenceDivider(0, 0, 0, 0));

        compactSidebarSwitch = CreatePreferenceSwitch();
        // IsChecked is set before the Checked/Unchecked handlers below are attached, so restoring
        // the stored value does not call SetCompactSidebar. The visual handlers attached in
        // CreatePreferenceSwitch still fire.
        compactSidebarSwitch.IsChecked = compactSidebar;
        compactSidebarSwitch.Checked += delegate { SetCompactSidebar(true); };
        compactSidebarSwitch.Unchecked += delegate { SetCompactSidebar(false); };
        host.Children.Add(CreatePreferenceSwitchRow(compactTitle, compactDescription, compactSidebarSwitch));
        host.Children.Add(CreatePreferenceDivider(0, 0, 0, 0));

        motionSectionTitle.Margin = new Thickness(0, 24, 0, 10);
        host.Children.Add(motionSectionTitle);
        host.Children.Add(CreatePreferenceDivider(0, 0, 0, 0));

        // Unlike compactSidebarSwitch this is a local, but CreatePreferenceSwitch has already
        // added it to preferenceSwitches.
        ToggleButton reduceMotionSwitch = CreatePreferenceSwitch();
        reduceMotionSwitch.IsChecked = reduceMotion;
        reduceMotionSwitch.Checked += delegate { SetReduceMotion(true); };
        reduceMotionSwitch.Unchecked += delegate { SetReduceMotion(false); };
        host.Children.Add(CreatePreferenceSwitchRow(reduceMotionTitle, reduceMotionDescription, reduceMotionSwitch));
        host.Children.Add(CreatePreferenceDivider(0, 0, 0, 0));

        // Runs only after every row is in host.
        UpdatePreferenceLocalization();
        // Resets windowMaterial to 0, highlights the first label, puts the frame at x = 0 and
        // calls ApplyBackdrop.
        SetWindowMaterial(0);
    }

    private static TextBlock CreatePreferenceSectionTitle()
    {
        return new TextBlock
        {
            FontFamily = new FontFamily("Segoe UI"),
            FontSize = 12,
            FontWeight = FontWeights.SemiBold,
            Foreground = new SolidColorBrush(Color.FromRgb(160, 157, 157)),
            Margin = new Thickness(0, 24, 0, 10)
        };
    }

    private static TextBlock CreatePreferenceLabel()
    {
        return new TextBlock
        {
            FontFamily = new FontFamily("Segoe UI"),
            FontSize = 13,
            FontWeight = FontWeights.SemiBold,
            Foreground = new SolidColorBrush(Color.FromRgb(224, 222, 222))
        };
    }

    private static TextBlock CreatePreferenceDescription()
    {
        return new TextBlock
        {
            FontFamily = new FontFamily("Segoe UI"),
            FontSize = 11,
            Foreground = new SolidColorBrush(Color.FromRgb(142, 139, 139)),
            Margin = new Thickness(0, 3, 0, 0)
        };
    }

    /// <summary>
    /// A 1 px high filled Border; its four arguments become the Margin.
    /// </summary>
    private static Border CreatePreferenceDivider(double left, double top, double right, double bottom)
    {
        return new Border
        {
            Height = 1,
            Background = new SolidColorBrush(Color.FromRgb(48, 46, 46)),
            Margin = new Thickness(left, top, right, bottom)
        };
    }

    /// <summary>
    /// The title and description become children of the new panel. A WPF element can have only one
    /// parent, so each TextBlock can go into one row only. The toggle's VerticalAlignment is
    /// changed in place.
    /// </summary>
    private static Grid CreatePreferenceSwitchRow(TextBlock title, TextBlock description, FrameworkElement toggle)
    {
        Grid row = new Grid { Height = 58 };
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        StackPanel labels = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        labels.Children.Add(title);
        labels.Children.Add(description);
        toggle.VerticalAlignment = VerticalAlignment.Center;

        Grid.SetColumn(labels, 0);
        Grid.SetColumn(toggle, 1);
        row.Children.Add(labels);
        row.Children.Add(toggle);
        return row;
    }

    /// <summary>
    /// Each switch is registered in preferenceSwitches. Loaded applies the visual without
    /// animation, so the first display matches IsChecked even if the Checked handler ran before the
    /// template existed.
    /// </summary>
    private ToggleButton CreatePreferenceSwitch()
    {
        ToggleButton toggle = new ToggleButton
        {
            Width = 36,
            Height = 20,
            Margin = new Thickness(0, 0, 2, 0),
            Padding = new Thickness(0),
            BorderThickness = new Thickness(0),
            Background = Brushes.Transparent,
            FocusVisualStyle = null,
            Cursor = Cursors.Hand,
            Template = CreatePreferenceSwitchTemplate()
        };

        preferenceSwitches.Add(toggle);
        toggle.Checked += delegate { AnimatePreferenceSwitch(toggle, true); };
        toggle.Unchecked += delegate { AnimatePreferenceSwitch(toggle, false); };
        toggle.Loaded += delegate { ApplyPreferenceSwitchVisual(toggle, false); };
        return toggle;
    }

    /// <summary>
    /// ApplyPreferenceSwitchVisual finds "SwitchTrack" and "SwitchThumb" by name, so both names
    /// must stay in step with it. The corner radius of 10 is half the toggle's 20 px height, which
    /// rounds the track ends fully.
    /// </summary>
    private static ControlTemplate CreatePreferenceSwitchTemplate()
    {
        ControlTemplate template = new ControlTemplate(typeof(ToggleButton));

        FrameworkElementFactory track = new FrameworkElementFactory(typeof(Border), "SwitchTrack");
        track.SetValue(Border.BackgroundProperty, new SolidColorBrush(Color.FromRgb(54, 52, 52)));
        track.SetValue(Border.CornerRadiusProperty, new CornerRadius(10));

        FrameworkElementFactory thumb = new FrameworkElementFactory(typeof(Ellipse), "SwitchThumb");
        thumb.SetValue(FrameworkElement.WidthProperty, 14.0);
        thumb.SetValue(FrameworkElement.HeightProperty, 14.0);
        thumb.SetValue(Shape.FillProperty, new SolidColorBrush(Color.FromRgb(239, 237, 237)));
        thumb.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Left);
        thumb.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
        thumb.SetValue(MarginProperty, new Thickness(3, 0, 0, 0));
        // If this transform reaches the element frozen, ApplyPreferenceSwitchVisual replaces it
        // with a new one before animating.
        thumb.SetValue(RenderTransformProperty, new TranslateTransform());

        track.AppendChild(thumb);
        template.VisualTree = track;
        return template;
    }

    /// <summary>
    /// Animates only when reduced motion is off and the window is loaded; otherwise it snaps. The
    /// on/off state is read from IsChecked inside ApplyPreferenceSwitchVisual.
    /// </summary>
    private void AnimatePreferenceSwitch(ToggleButton toggle, bool isOn)
    {
        ApplyPreferenceSwitchVisual(toggle, !reduceMotion && IsLoaded);
    }

    private void ApplyPreferenceSwitchVisual(ToggleButton toggle, bool animate)
    {
        if (toggle == null || toggle.Template == null)
        {
            return;
        }

        // Builds the template's visual tree if it does not exist yet, so FindName can return the
        // parts. If either part is still missing, the method returns without changing anything.
        toggle.ApplyTemplate();

        Border track = toggle.Template.FindName("SwitchTrack", toggle) as Border;
        Ellipse thumb = toggle.Template.FindName("SwitchThumb", toggle) as Ellipse;
        if (track == null || thumb == null)
        {
            return;
        }

        bool isOn = toggle.IsChecked == true;
        Color targetColor = isOn ? Color.FromRgb(137, 63, 194) : Color.FromRgb(54, 52, 52);
        SolidColorBrush brush = track.Background as SolidColorBrush;
        // A frozen brush can be neither animated nor changed, so it is replaced with a fresh brush
        // owned by this toggle.
        if (brush == null || brush.IsFrozen)
        {
            brush = new SolidColorBrush(targetColor);
            track.Background = brush;
        }

        TranslateTransform transform = thumb.RenderTransform as TranslateTransform;
        if (transform == null || transform.IsFrozen)
        {
            transform = new TranslateTransform();
            thumb.RenderTransform = transform;
        }
        // The thumb starts at the 3 px left margin. Moving it 16 px puts it at 3 + 16 = 19, ending
        // at 33 inside the 36 px track, which leaves the same 3 px gap on the right.
        double targetX = isOn ? 16 : 0;

        if (!animate)
        {
            // Removing the held animation first matters: otherwise the animated value would keep
            // hiding the plain assignment.
            brush.BeginAnimation(SolidColorBrush.ColorProperty, null);
            brush.Color = targetColor;
            transform.BeginAnimation(TranslateTransform.XProperty, null);
            transform.X = targetX;
            return;
        }

        // From reads the current effective value, so toggling mid-animation reverses from wherever
        // the thumb and color are. SnapshotAndReplace then discards the old animation.
        ColorAnimation colorAnimation = new ColorAnimation
        {
            From = brush.Color,
            To = targetColor,
            Duration = TimeSpan.FromMilliseconds(175),
            EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
        };

        DoubleAnimation translateAnimation = new DoubleAnimation
        {
            From = transform.X,
            To = targetX,
            Duration = TimeSpan.FromMilliseconds(185),
            EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
        };

        brush.BeginAnimation(SolidColorBrush.ColorProperty, colorAnimation, HandoffBehavior.SnapshotAndReplace);
        transform.BeginAnimation(TranslateTransform.XProperty, translateAnimation, HandoffBehavior.SnapshotAndReplace);
    }

    /// <summary>
    /// The Border's background is bound to the Button's Background (Transparent here). The template
    /// has no triggers, so there is no default hover or press chrome; hover feedback comes only
    /// from AnimateMaterialText.
    /// </summary>
    private static ControlTemplate CreateMaterialButtonTemplate()
    {
        ControlTemplate template = new ControlTemplate(typeof(Button));

        FrameworkElementFactory surface = new FrameworkElementFactory(typeof(Border), "MaterialSurface");
        surface.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(Control.BackgroundProperty));
        surface.SetValue(Border.CornerRadiusProperty, new CornerRadius(3));

        FrameworkElementFactory presenter = new FrameworkElementFactory(typeof(ContentPresenter));
        presenter.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
        presenter.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);

        surface.AppendChild(presenter);
        template.VisualTree = surface;
        return template;
    }

    /// <summary>
    /// Ignores indexes outside the label list. Hovering scales the label to 1.055 and fades its
    /// glow to 0.48; leaving returns to 1.0 and 0. It snaps instead of easing when reduced motion
    /// is on or the window is not loaded.
    /// </summary>
    private void AnimateMaterialText(int index, bool hovered)
    {
        if (index < 0 || index >= materialButtonTexts.Count)
        {
            return;
        }

        ScaleTransform scale = materialTextScales[index];
        DropShadowEffect glow = materialTextGlows[index];
        double targetScale = hovered ? 1.055 : 1.0;
        double targetGlow = hovered ? 0.48 : 0.0;

        if (reduceMotion || !IsLoaded)
        {
            scale.BeginAnimation(ScaleTransform.ScaleXProperty, null);
            scale.BeginAnimation(ScaleTransform.ScaleYProperty, null);
            glow.BeginAnimation(DropShadowEffect.OpacityProperty, null);
            scale.ScaleX = scale.ScaleY = targetScale;
            glow.Opacity = targetGlow;
            return;
        }

        CubicEase ease = new CubicEase { EasingMode = EasingMode.EaseOut };
        scale.BeginAnimation(ScaleTransform.ScaleXProperty, new DoubleAnimation(scale.ScaleX, targetScale, TimeSpan.FromMilliseconds(135)) { EasingFunction = ease }, HandoffBehavior.SnapshotAndReplace);
        scale.BeginAnimation(ScaleTransform.ScaleYProperty, new DoubleAnimation(scale.ScaleY, targetScale, TimeSpan.FromMilliseconds(135)) { EasingFunction = ease }, HandoffBehavior.SnapshotAndReplace);
        glow.BeginAnimation(DropShadowEffect.OpacityProperty, new DoubleAnimation(glow.Opacity, targetGlow, TimeSpan.FromMilliseconds(145)) { EasingFunction = ease }, HandoffBehavior.SnapshotAndReplace);
    }

    /// <summary>
    /// Recolors every label so only the one at windowMaterial is highlighted. A value outside 0–4
    /// leaves all five grey.
    /// </summary>
    private void UpdateMaterialButtons()
    {
        if (materialButtons == null)
        {
            return;
        }

        int selectedIndex = windowMaterial;

        for (int i = 0; i < materialButtons.Length; i++)
        {
            bool selected = i == selectedIndex;
            materialButtonTexts[i].Foreground = new SolidColorBrush(selected ? Color.FromRgb(245, 235, 255) : Color.FromRgb(170, 167, 167));
        }

        if (materialSelectionTransform == null)
        {
            return;
        }

        // Example: windowMaterial 3 gives 3 × 66 = 198, the left edge of the fourth segment.
        double targetX = selectedIndex * 66.0;

        // Only reduceMotion decides here; IsLoaded is not checked.
        if (reduceMotion)
        {
            materialSelectionTransform.BeginAnimation(TranslateTransform.XProperty, null);
            materialSelectionTransform.X = targetX;
            return;
        }

        DoubleAnimation anim = new DoubleAnimation
        {
            From = materialSelectionTransform.X,
            To = targetX,
            Duration = TimeSpan.FromMilliseconds(190),
            EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
        };

        materialSelectionTransform.BeginAnimation(TranslateTransform.XProperty, anim, HandoffBehavior.SnapshotAndReplace);
    }

    /// <summary>
    /// Stores the index before updating the picker, because UpdateMaterialButtons reads
    /// windowMaterial; ApplyBackdrop runs last. The value is not range-checked.
    /// </summary>
    private void SetWindowMaterial(int material)
    {
        windowMaterial = material;
        UpdateMaterialButtons();
        ApplyBackdrop();
    }

    private void SetCompactSidebar(bool compact)
    {
        // Returns early only when the state is unchanged and sidebarAnimation is null. While that
        // field is set, a repeat call with the same value re-applies the layout and calls
        // AnimateSidebar again.
        if (compactSidebar == compact && sidebarAnimation == null)
        {
            return;
        }

        compactSidebar = compact;

        foreach (NavigationItemVisual item in navigationItems)
        {
            // In compact mode the icon column takes the whole width and the label column shrinks
            // to 0, centering the icon. The label then moves into a tooltip, translated for
            // activeLanguageCode, that appears after 650 ms.
            if (compact)
            {
                AnimateVisibility(item.LabelText, false);
                if (item.CountText != null)
                {
                    AnimateVisibility(item.CountText, false);
                }

                item.Layout.Margin = new Thickness(0);
                item.IconColumn.Width = new GridLength(1, GridUnitType.Star);
                item.LabelColumn.Width = new GridLength(0);
                item.IconElement.HorizontalAlignment = HorizontalAlignment.Center;
                item.IconElement.Margin = new Thickness(0);
                item.Button.ToolTip = CreateCaptionToolTip(TranslateNavigation(item.TurkishLabel, GetStrings(activeLanguageCode), activeLanguageCode));
                ToolTipService.SetInitialShowDelay(item.Button, 650);
                continue;
            }

            // The expanded layout restores a fixed 29 px icon column, the item's stored IconMargin
            // and the star-sized label column, and drops the tooltip.
            AnimateVisibility(item.LabelText, true);
            if (item.CountText != null)
            {
                AnimateVisibility(item.CountText, true);
            }

            item.Layout.Margin = new Thickness(10, 0, 9, 0);
            item.IconColumn.Width = new GridLength(29);
            item.LabelColumn.Width = new GridLength(1, GridUnitType.Star);
            item.IconElement.HorizontalAlignment = HorizontalAlignment.Left;
            item.IconElement.Margin = item.IconMargin;
            item.Button.ToolTip = null;
        }

        foreach (NavigationGroupVisual group in navigationGroups)
        {
            AnimateVisibility(group.Text, !compact);
        }

        if (brandManagerText != null)
        {
            AnimateVisibility(brandManagerText, !compact);
        }

        AnimateVisibility(developmentLink, !compact);
        AnimateVisibility(footerDivider, !compact);
        AnimateVisibility(footerStatusLabels, !compact);

        // Must run after compactSidebar is updated, because GetSidebarModeTooltip reads it to pick
        // the text.
        if (sidebarModeButton != null)
        {
            sidebarModeButton.ToolTip = CreateCaptionToolTip(GetSidebarModeTooltip());
        }

        // The sidebar's target width: 64 when compact, 224 when expanded.
        AnimateSidebar(compact ? 64 : 224);
    }

    /// <summary>
    /// The tooltip names the action the button would take: collapse while expanded, expand while
    /// compact. Only "tr" (any case) selects Turkish; any other code, including null, gets English.
    /// </summary>
    private string GetSidebarModeTooltip()
    {
        bool turkish = string.Equals(activeLanguageCode, "tr", StringComparison.OrdinalIgnoreCase);
        if (!compactSidebar)
        {
            return turkish ? "Kenar çubuğunu daralt" : "Collapse sidebar";
        }

        return turkish ? "Kenar çubuğunu genişlet" : "Expand sidebar";
    }

    /// <summary>
    /// Uses the same targets as the material labels: 1.055 scale and 0.48 glow on hover. Nothing
    /// happens unless the glyph's RenderTransform is a ScaleTransform; the glow is optional and
    /// skipped when null.
    /// </summary>
    private void AnimateSidebarModeGlyph(bool hovered)
    {
        if (sidebarModeGlyph == null)
        {
            return;
        }

        ScaleTransform transform = sidebarModeGlyph.RenderTransform as ScaleTransform;
        if (transform == null)
        {
            return;
        }

        double targetScale = hovered ? 1.055 : 1.0;
        double targetGlow = hovered ? 0.48 : 0.0;

        if (reduceMotion || !IsLoaded)
        {
            transform.BeginAnimation(ScaleTransform.ScaleXProperty, null);
            transform.BeginAnimation(ScaleTransform.ScaleYProperty, null);
            transform.ScaleX = targetScale;
            transform.ScaleY = targetScale;

            if (sidebarModeGlow != null)
            {
                sidebarModeGlow.BeginAnimation(DropShadowEffect.OpacityProperty, null);
                sidebarModeGlow.Opacity = targetGlow;
            }

            return;
        }

        CubicEase ease = new CubicEase { EasingMode = EasingMode.EaseOut };
        // With no handoff argument, BeginAnimation uses SnapshotAndReplace, so this behaves like
        // the material-label animations.
        transform.BeginAnimation(ScaleTransform.ScaleXProperty, new DoubleAnimation(transform.ScaleX, targetScale, TimeSpan.FromMilliseconds(135)) { EasingFunction = ease });
        transform.BeginAnimation(ScaleTransform.ScaleYProperty, new DoubleAnimation(transform.ScaleY, targetScale, TimeSpan.FromMilliseconds(135)) { EasingFunction = ease });

        if (sidebarModeGlow != null)
        {
            sidebarModeGlow.BeginAnimation(DropShadowEffect.OpacityProperty, new DoubleAnimation(sidebarModeGlow.Opacity, targetGlow, TimeSpan.FromMilliseconds(145)) { EasingFunction = ease });
        }
    }

    /// <summary>
    /// Unlike the material template, the background is fixed to Transparent rather than bound, so a
    /// Background set on the button does not show. The ContentPresenter centers the glyph.
    /// </summary>
    private static ControlTemplate CreateSidebarModeButtonTemplate()
    {
        ControlTemplate template = new ControlTemplate(typeof(Button));

        FrameworkElementFactory surface = new FrameworkElementFactory(typeof(Border), "SidebarModeSurface");
        surface.SetValue(Border.BackgroundProperty, Brushes.Transparent);
        surface.SetValue(Border.CornerRadiusProperty, new CornerRadius(5));

        FrameworkElementFactory presenter = new FrameworkElementFactory(typeof(ContentPresenter));
        presenter.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
        presenter.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);

        surface.AppendChild(presenter);
        template.VisualTree = surface;
        return template;
    }
}
