/*
 * Handles window-level events for the main WPF window and builds its chrome from code: it sets a
 * dark DWM backdrop, creates templated caption and footer buttons, and routes title-bar,
 * navigation, language and lifecycle events to helpers kept elsewhere in the class. ApplyBackdrop
 * reads windowMaterial and runs when the window handle is created, after load, again on a short
 * timer, and on every activation. Closing either hides the window to the tray while a managed game
 * runs or tears down timers, the plugin pipe and the tray. The file ends with interop structs,
 * scan and navigation state holders, and two WinForms panels that paint black.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Web.Script.Serialization;
using System.Windows.Threading;

internal sealed partial class MainWindow : Window
{
    /// <summary>
    /// Applies the DWM backdrop chosen by windowMaterial. Each native call sits in its own empty
    /// catch, so a missing attribute on an older Windows build skips only that step. The method
    /// returns at once while the handle is still zero.
    /// </summary>
    private void ApplyBackdrop()
    {
        var handle = new WindowInteropHelper(this).Handle;
        if (handle == IntPtr.Zero) return;

        int dark;
        // Attribute 20 turns on immersive dark mode. Attribute 33 with value 2 asks for rounded
        // window corners. The same local is reused as the ref argument for both calls.
        try { dark = 1; DwmSetWindowAttribute(handle, 20, ref dark, sizeof(int)); } catch (Exception) { }
        try { dark = 2; DwmSetWindowAttribute(handle, 33, ref dark, sizeof(int)); } catch (Exception) { }
        // Maps windowMaterial to a system backdrop type: 2 stays 2 (main-window Mica), 3 or 4 give
        // 1 (no system backdrop), and any other value gives 3 (transient/acrylic). For example,
        // windowMaterial 5 yields 3.
        var backdrop = windowMaterial == 2 ? 2 : (windowMaterial == 3 || windowMaterial == 4 ? 1 : 3);
        try { DwmSetWindowAttribute(handle, 38, ref backdrop, sizeof(int)); } catch (Exception) { }
        try
        {
            // Margins of -1 spread the DWM frame over the whole client area so the backdrop shows
            // through. Materials 3 and 4 use zero margins, which keeps the frame at its normal
            // size.
            var margins = (windowMaterial == 3 || windowMaterial == 4)
                ? new FrameMargins { Left = 0, Right = 0, Top = 0, Bottom = 0 }
                : new FrameMargins { Left = -1, Right = -1, Top = -1, Bottom = -1 };
            DwmExtendFrameIntoClientArea(handle, ref margins);
        }
        catch (Exception) { }
        if (darkContentSurface != null)
        {
            // Surface tint follows the same split: alpha 226 over Mica, fully opaque for materials
            // 3 and 4 (no system backdrop), and alpha 202 for the acrylic case, so more of the
            // backdrop shows through.
            var surfaceColor = windowMaterial == 2
                ? Color.FromArgb(226, 20, 19, 19)
                : (windowMaterial == 3 || windowMaterial == 4
                    ? Color.FromRgb(20, 19, 19)
                    : Color.FromArgb(202, 20, 19, 19));
            darkContentSurface.Background = new SolidColorBrush(surfaceColor);
        }
        try
        {
            // WPF clears the window with an opaque colour by default. A transparent composition
            // background lets the extended DWM frame show behind the content.
            var source = HwndSource.FromHwnd(handle);
            if (source != null && source.CompositionTarget != null) source.CompositionTarget.BackgroundColor = Colors.Transparent;
        }
        catch (Exception) { }
        // SWP_NOSIZE, NOMOVE, NOZORDER and FRAMECHANGED make Windows recompute the frame without
        // moving the window, so the new attributes take effect.
        try { SetWindowPos(handle, IntPtr.Zero, 0, 0, 0, 0, 0x0001 | 0x0002 | 0x0004 | 0x0020); } catch (Exception) { }
        // RDW_INVALIDATE, ERASE, ALLCHILDREN and FRAME force a full repaint, including the frame.
        // UpdateWindow then paints right away instead of waiting for the queue.
        try { RedrawWindow(handle, IntPtr.Zero, IntPtr.Zero, 0x0001 | 0x0004 | 0x0080 | 0x0400); UpdateWindow(handle); } catch (Exception) { }
        try { DwmFlush(); } catch (Exception) { }
    }

    /// <summary>
    /// Turns the executable's associated icon into a WPF image. BitmapCacheOption.OnLoad reads the
    /// whole stream before the using blocks dispose it. Freeze makes the frame read-only and usable
    /// from any thread.
    /// </summary>
    private static ImageSource ReadAppIcon()
    {
        using (var icon = System.Drawing.Icon.ExtractAssociatedIcon(System.Windows.Forms.Application.ExecutablePath))
        using (var stream = new MemoryStream())
        {
            icon.Save(stream);
            stream.Position = 0;
            var frame = BitmapFrame.Create(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
            frame.Freeze();
            return frame;
        }
    }

    /// <summary>
    /// Builds a 46×32 caption button that draws only the given path geometry. OverridesDefaultStyle
    /// and the custom template drop the default button chrome. closeButton chooses the tooltip text
    /// and the hover colour.
    /// </summary>
    private static Button CreateCaptionButton(string geometry, bool closeButton)
    {
        var button = new Button
        {
            Width = 46,
            Height = 32,
            Padding = new Thickness(0),
            BorderThickness = new Thickness(0),
            Background = Brushes.Transparent,
            Foreground = Brushes.White,
            FocusVisualStyle = null,
            Cursor = Cursors.Hand,
            ToolTip = CreateCaptionToolTip(closeButton ? "Kapat" : "Simge durumuna küçült"),
            OverridesDefaultStyle = true
        };
        var path = new System.Windows.Shapes.Path { Data = Geometry.Parse(geometry), Stroke = Brushes.White, StrokeThickness = 1.35, StrokeStartLineCap = PenLineCap.Round, StrokeEndLineCap = PenLineCap.Round, Width = 12, Height = 12, Stretch = Stretch.None, HorizontalAlignment = System.Windows.HorizontalAlignment.Center, VerticalAlignment = System.Windows.VerticalAlignment.Center };
        var template = new ControlTemplate(typeof(Button));
        // The template Border is named so the hover setter can target it by name through its third
        // argument.
        var surface = new FrameworkElementFactory(typeof(Border), "ButtonSurface");
        surface.SetValue(Border.BackgroundProperty, Brushes.Transparent);
        var presenter = new FrameworkElementFactory(typeof(ContentPresenter));
        presenter.SetValue(System.Windows.FrameworkElement.HorizontalAlignmentProperty, System.Windows.HorizontalAlignment.Center);
        presenter.SetValue(System.Windows.FrameworkElement.VerticalAlignmentProperty, System.Windows.VerticalAlignment.Center);
        surface.AppendChild(presenter);
        template.VisualTree = surface;
        var hover = new Trigger { Property = UIElement.IsMouseOverProperty, Value = true };
        // The close button turns solid red on hover. The other caption buttons get white at alpha
        // 48, a faint highlight over the dark surface.
        hover.Setters.Add(new Setter(Border.BackgroundProperty, new SolidColorBrush(closeButton ? Color.FromRgb(232, 17, 35) : Color.FromArgb(48, 255, 255, 255)), "ButtonSurface"));
        template.Triggers.Add(hover);
        var pressed = new Trigger { Property = System.Windows.Controls.Primitives.ButtonBase.IsPressedProperty, Value = true };
        // This setter has no target name, so it dims the whole button to 78% while it is pressed.
        pressed.Setters.Add(new Setter(UIElement.OpacityProperty, 0.78));
        template.Triggers.Add(pressed);
        button.Template = template;
        button.Content = path;
        return button;
    }

    /// <summary>
    /// Template for footer link buttons. It shows content left-aligned with a 3-pixel inset on a
    /// Border with rounded corners. On hover the Border gets a white wash at alpha 24 and the
    /// button foreground turns light violet.
    /// </summary>
    private static ControlTemplate CreateFooterLinkTemplate()
    {
        var template = new ControlTemplate(typeof(Button));
        var surface = new FrameworkElementFactory(typeof(Border), "FooterSurface");
        surface.SetValue(Border.BackgroundProperty, Brushes.Transparent);
        surface.SetValue(Border.CornerRadiusProperty, new CornerRadius(5));
        var presenter = new FrameworkElementFactory(typeof(ContentPresenter));
        presenter.SetValue(System.Windows.FrameworkElement.MarginProperty, new Thickness(3, 0, 0, 0));
        presenter.SetValue(System.Windows.FrameworkElement.HorizontalAlignmentProperty, System.Windows.HorizontalAlignment.Left);
        presenter.SetValue(System.Windows.FrameworkElement.VerticalAlignmentProperty, System.Windows.VerticalAlignment.Center);
        surface.AppendChild(presenter);
        template.VisualTree = surface;
        var hover = new Trigger { Property = UIElement.IsMouseOverProperty, Value = true };
        hover.Setters.Add(new Setter(Border.BackgroundProperty, new SolidColorBrush(Color.FromArgb(24, 255, 255, 255)), "FooterSurface"));
        hover.Setters.Add(new Setter(Control.ForegroundProperty, new SolidColorBrush(Color.FromRgb(216, 176, 255))));
        template.Triggers.Add(hover);
        return template;
    }

    /// <summary>
    /// Shared dark tooltip style for caption buttons: a near-black fill with a 1-pixel muted
    /// border.
    /// </summary>
    private static System.Windows.Controls.ToolTip CreateCaptionToolTip(string text)
    {
        return new System.Windows.Controls.ToolTip
        {
            Content = text,
            Background = new SolidColorBrush(Color.FromRgb(10, 10, 12)),
            Foreground = Brushes.White,
            BorderBrush = new SolidColorBrush(Color.FromRgb(62, 55, 72)),
            BorderThickness = new Thickness(1),
            Padding = new Thickness(8, 4, 8, 4)
        };
    }

    private void OnAddGame(object sender, RoutedEventArgs e)
    {
        AddGameFolder();
    }

    /// <summary>
    /// Installs the plugin for the entry whose Id matches currentGameId, ignoring case. Only the
    /// first match is used. If nothing matches, nothing happens.
    /// </summary>
    private void OnInstallFromInstallationPage(object sender, RoutedEventArgs e)
    {
        foreach (var entry in installationEntries)
        {
            if (string.Equals(entry.Id, currentGameId, StringComparison.OrdinalIgnoreCase))
            {
                InstallPluginForGame(entry);
                break;
            }
        }
    }

    /// <summary>
    /// The list's ScrollViewer exists only after its template is applied, so the setup is deferred
    /// to Loaded priority. languageScrollHooked is checked again inside the callback because
    /// several Loaded events can queue callbacks before the first one runs.
    /// </summary>
    private void OnLanguageListLoaded(object sender, RoutedEventArgs e)
    {
        if (languageScrollHooked) return;
        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, new Action(delegate
        {
            var scrollViewer = FindFirstVisualChild<ScrollViewer>(languageList);
            if (scrollViewer == null || languageScrollHooked) return;
            languageScrollHooked = true;
            // Turning off CanContentScroll switches to pixel scrolling, which smooth wheel
            // scrolling needs. MaxHeight caps the popup list at 326 pixels.
            scrollViewer.CanContentScroll = false;
            scrollViewer.ClipToBounds = true;
            scrollViewer.MaxHeight = 326;
            ApplyDarkScrollStyle(scrollViewer);
            EnableSmoothWheelScroll(scrollViewer);
        }));
    }

    private void OnLanguageSelected(object sender, SelectionChangedEventArgs e)
    {
        var option = languageList.SelectedItem as LanguageOption;
        if (option == null) return;
        // The Windows-default entry resolves to the detected system language instead of its own
        // Code, so the text follows the OS setting.
        activeLanguageCode = option.IsWindowsDefault ? windowsLanguageCode : option.Code;
        UpdateLocalizedText();
        if (languagePopup != null) languagePopup.IsOpen = false;
    }

    private void OnLanguageButtonClick(object sender, RoutedEventArgs e)
    {
        languagePopup.IsOpen = !languagePopup.IsOpen;
    }

    private static void OnYoutube(object sender, RoutedEventArgs e)
    {
        try { Process.Start(new ProcessStartInfo("https://modhub.example") { UseShellExecute = true }); }
        catch (Exception) { }
    }

    private void OnCompactToggleMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
    {
        AnimateSidebarModeGlyph(true);
    }

    private void OnCompactToggleMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
    {
        AnimateSidebarModeGlyph(false);
    }

    /// <summary>
    /// With a switch present, flipping its IsChecked keeps the switch showing the new mode. Without
    /// a switch, the mode is applied directly.
    /// </summary>
    private void OnCompactToggleClick(object sender, RoutedEventArgs e)
    {
        if (compactSidebarSwitch != null)
            compactSidebarSwitch.IsChecked = !compactSidebar;
        else
            SetCompactSidebar(!compactSidebar);
    }

    /// <summary>
    /// Deferred so the selection frame moves after layout has settled on the new sizes.
    /// </summary>
    private void OnNavigationSizeChanged(object sender, SizeChangedEventArgs e)
    {
        Dispatcher.BeginInvoke(new Action(delegate { MoveNavigationSelectionFrame(false); }));
    }

    private void OnNavigationScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        Dispatcher.BeginInvoke(new Action(delegate { MoveNavigationSelectionFrame(false); }));
    }

    /// <summary>
    /// A left double-click toggles maximize. A single left press starts a drag. DragMove throws if
    /// the left button is already up by the time it runs, so that case is ignored.
    /// </summary>
    private void OnTitleBarMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        if (e.ChangedButton != System.Windows.Input.MouseButton.Left) return;
        if (e.ClickCount == 2)
        {
            WindowState = WindowState == System.Windows.WindowState.Maximized ? System.Windows.WindowState.Normal : System.Windows.WindowState.Maximized;
            return;
        }
        try { DragMove(); }
        catch (Exception) { }
    }

    private void OnMinimizeWindow(object sender, RoutedEventArgs e)
    {
        WindowState = System.Windows.WindowState.Minimized;
    }

    private void OnMaximizeWindow(object sender, RoutedEventArgs e)
    {
        WindowState = WindowState == System.Windows.WindowState.Maximized ? System.Windows.WindowState.Normal : System.Windows.WindowState.Maximized;
    }

    private void OnCloseWindow(object sender, RoutedEventArgs e)
    {
        Close();
    }

    /// <summary>
    /// Any key on the navigation shows the focus ring on the first selected item only.
    /// </summary>
    private void OnNavigationKey(object sender, System.Windows.Input.KeyEventArgs e)
    {
        foreach (var item in navigationItems)
        {
            if (!item.Selected) continue;
            item.KeyboardRing = true;
            RenderNavigationItem(item);
            break;
        }
    }

    /// <summary>
    /// A left click anywhere closes the language popup unless the pointer is over the language
    /// button. Skipping the button stops its own toggle from reopening a popup that was just
    /// closed. All keyboard rings are cleared and redrawn.
    /// </summary>
    private void OnWindowMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        if (e.ChangedButton != System.Windows.Input.MouseButton.Left) return;
        if (languagePopup != null && languagePopup.IsOpen && (languageButton == null || !languageButton.IsMouseOver))
            languagePopup.IsOpen = false;
        foreach (var item in navigationItems)
        {
            if (!item.KeyboardRing) continue;
            item.KeyboardRing = false;
            RenderNavigationItem(item);
        }
    }

    /// <summary>
    /// Runs once the native handle exists, the earliest point where ApplyBackdrop can work.
    /// WM_SETICON with null arguments clears the small window icon, and -34 (GCLP_HICONSM) clears
    /// the class small icon.
    /// </summary>
    private void OnWindowSourceInitialized(object sender, EventArgs e)
    {
        ApplyBackdrop();
        var handle = new WindowInteropHelper(this).Handle;
        try
        {
            SendMessage(handle, 0x0080, IntPtr.Zero, IntPtr.Zero);
            SetClassLongPtr(handle, -34, IntPtr.Zero);
        }
        catch (Exception) { }
    }

    /// <summary>
    /// First loads the data pages at Loaded priority. Then it reapplies the backdrop every 120 ms
    /// for 8 ticks, about 960 ms, to cover frames drawn before DWM has settled.
    /// </summary>
    private void OnWindowLoaded(object sender, RoutedEventArgs e)
    {
        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, new Action(delegate
        {
            RefreshInstallations(false);
            LoadTruckHistory();
            RefreshSoundManagerPages();
            ApplyBackdrop();
            MoveNavigationSelectionFrame(false);
            InvalidateVisual();
        }));
        var startupRefresh = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(120) };
        // refreshCount is captured by the tick handler, so each load gets its own counter and the
        // timer stops itself on the eighth tick.
        int refreshCount = 0;
        startupRefresh.Tick += delegate
        {
            ApplyBackdrop();
            InvalidateVisual();
            UpdateLayout();
            if (++refreshCount >= 8) startupRefresh.Stop();
        };
        startupRefresh.Start();
    }

    /// <summary>
    /// DWM can drop backdrop attributes when focus changes, so they are set again on every
    /// activation.
    /// </summary>
    private void OnWindowActivated(object sender, EventArgs e)
    {
        ApplyBackdrop();
    }

    private void OnGameTelemetryTick(object sender, EventArgs e)
    {
        RefreshGameTelemetry();
    }

    /// <summary>
    /// While a managed game runs and no explicit exit was asked for, closing is cancelled and the
    /// window hides to the tray instead. A real close disposes the tray.
    /// </summary>
    private void OnWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
    {
        if (!explicitApplicationExit && IsAnyManagedGameRunning())
        {
            e.Cancel = true;
            HideToGameTray();
            return;
        }
        DisposeGameTray();
    }

    /// <summary>
    /// Stops both timers and the plugin pipe so no tick or pipe work runs against a closed window.
    /// </summary>
    private void OnWindowClosed(object sender, EventArgs e)
    {
        if (gameTelemetryTimer != null) gameTelemetryTimer.Stop();
        if (gameSessionTrayMonitor != null) gameSessionTrayMonitor.Stop();
        StopPluginPipe();
        DisposeGameTray();
    }

    /// <summary>
    /// Sequential layout gives the left, right, top, bottom order the native margins argument of
    /// DwmExtendFrameIntoClientArea expects.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct FrameMargins
    {
        internal int Left, Right, Top, Bottom;
    }

    /// <summary>
    /// Field order follows the Win32 MEMORY_BASIC_INFORMATION layout. Pointer-sized fields track
    /// the process bitness.
    /// </summary>
    private struct MemoryBasicInformation
    {
        public IntPtr BaseAddress;
        public IntPtr AllocationBase;
        public uint AllocationProtect;
        public ushort PartitionId;
        public IntPtr RegionSize;
        public uint State;
        public uint Protect;
        public uint Type;
    }

    /// <summary>
    /// A single memory match: the process it belongs to, the address, a Width, and a flag for
    /// floating-point values.
    /// </summary>
    private sealed class MoneyMemoryCandidate
    {
        public int ProcessId;
        public IntPtr Address;
        public int Width;
        public bool FloatingPoint;
    }

    /// <summary>
    /// Keeps a list of address strings together with the process id and process start time they
    /// were recorded for.
    /// </summary>
    private sealed class DamageAddressCache
    {
        public int ProcessId { get; set; }
        public long ProcessStartUtcTicks { get; set; }
        public List<string> Addresses { get; set; }
    }

    /// <summary>
    /// Collects matches and scan status. Matches is readonly and starts empty, so callers add to it
    /// without a null check.
    /// </summary>
    private sealed class MoneyScanResult
    {
        public readonly List<MoneyMemoryCandidate> Matches = new List<MoneyMemoryCandidate>();
        public bool GameFound;
        public bool Truncated;
        public int OpenError;
    }

    /// <summary>
    /// Per-item navigation state. Selected, Hovered, KeyboardRing and AccentVisible are the inputs
    /// RenderNavigationItem uses to redraw the item. Labels are kept in two languages for switching
    /// at runtime.
    /// </summary>
    private sealed class NavigationItemVisual
    {
        internal Button Button;
        internal Border Surface;
        internal SolidColorBrush SurfaceBrush;
        internal SolidColorBrush TextBrush;
        internal DropShadowEffect TextGlow;
        internal Border Accent;
        internal TextBlock LabelText;
        internal ScaleTransform LabelScale;
        internal TextBlock CountText;
        internal System.Windows.Controls.Grid Layout;
        internal ColumnDefinition IconColumn;
        internal ColumnDefinition LabelColumn;
        internal FrameworkElement IconElement;
        internal Thickness IconMargin;
        internal string TurkishLabel;
        internal string EnglishLabel;
        internal bool Selected;
        internal bool Hovered;
        internal bool KeyboardRing;
        internal bool AccentVisible;
    }

    private sealed class NavigationGroupVisual
    {
        internal TextBlock Text;
        internal string TurkishTitle;
        internal string EnglishTitle;
    }

    /// <summary>
    /// Notifies only for NativeName, so that is the one field a bound view refreshes after the item
    /// is created.
    /// </summary>
    private sealed class LanguageOption : System.ComponentModel.INotifyPropertyChanged
    {
        public string Code { get; set; }
        private string nativeName;
        public string NativeName
        {
            get { return nativeName; }
            set
            {
                // Setting the same value raises no event, which avoids redundant refreshes.
                if (nativeName == value) return;
                nativeName = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("NativeName"));
            }
        }
        public string EnglishName { get; set; }
        public bool IsWindowsDefault { get; set; }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Lists without an item template show NativeName through ToString.
        /// </summary>
        public override string ToString()
        {
            return NativeName;
        }
    }
}

/// <summary>
/// WinForms panel that fills its client area with solid black after the base background paint.
/// Transparent BackColor plus user painting leaves the black fill as the only visible surface.
/// </summary>
internal sealed class GlassPanel : System.Windows.Forms.Panel
{
    private readonly MainWindow owner;
    internal GlassPanel(MainWindow owner)
    {
        this.owner = owner;
        SetStyle(System.Windows.Forms.ControlStyles.UserPaint |
                 System.Windows.Forms.ControlStyles.SupportsTransparentBackColor |
                 System.Windows.Forms.ControlStyles.AllPaintingInWmPaint |
                 System.Windows.Forms.ControlStyles.OptimizedDoubleBuffer, true);
        BackColor = System.Drawing.Color.Transparent;
    }
    protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs e)
    {
        base.OnPaintBackground(e);
        using (var fill = new System.Drawing.SolidBrush(System.Drawing.Color.Black)) e.Graphics.FillRectangle(fill, ClientRectangle);
    }
}

internal sealed class RoundedContentPanel : System.Windows.Forms.Panel
{
    private readonly MainWindow owner;
    /// <summary>
    /// With this constructor the owner stays null. Only the overload that takes an owner sets it.
    /// </summary>
    internal RoundedContentPanel()
    {
        SetStyle(System.Windows.Forms.ControlStyles.UserPaint |
                 System.Windows.Forms.ControlStyles.ResizeRedraw |
                 System.Windows.Forms.ControlStyles.SupportsTransparentBackColor |
                 System.Windows.Forms.ControlStyles.AllPaintingInWmPaint |
                 System.Windows.Forms.ControlStyles.OptimizedDoubleBuffer, true);
    }

    internal RoundedContentPanel(MainWindow owner) : this()
    {
        this.owner = owner;
    }

    /// <summary>
    /// The base background paint is skipped, so the black fill is the only background drawn.
    /// </summary>
    protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs e)
    {
        e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
        using (var fill = new System.Drawing.SolidBrush(System.Drawing.Color.Black)) e.Graphics.FillRectangle(fill, ClientRectangle);
    }

    /// <summary>
    /// Clips the panel to a rounded rectangle with a 14-pixel corner radius. Below 30 pixels in
    /// either dimension the 28-pixel arcs would not fit, so the region is left as it was. The old
    /// region is disposed only after the new one is assigned.
    /// </summary>
    protected override void OnResize(EventArgs e)
    {
        base.OnResize(e);
        if (Width < 30 || Height < 30) return;
        // Right and bottom are reduced by one so the arcs end on the last pixel. For example, a
        // 200×100 panel gives the rectangle 0..199 by 0..99.
        using (var path = CreatePath(new System.Drawing.Rectangle(0, 0, Width - 1, Height - 1), 14)) {
            var old = Region;
            Region = new System.Drawing.Region(path);
            if (old != null) old.Dispose();
        }
    }

    /// <summary>
    /// Traces the four corner arcs clockwise from the top-left, starting at 180°. Each arc sweeps
    /// 90° inside a square of side 2×radius. CloseFigure adds the left edge, and the straight edges
    /// between arcs are added by GraphicsPath.
    /// </summary>
    private static System.Drawing.Drawing2D.GraphicsPath CreatePath(System.Drawing.Rectangle bounds, int radius)
    {
        var path = new System.Drawing.Drawing2D.GraphicsPath();
        int d = radius * 2;
        path.AddArc(bounds.Left, bounds.Top, d, d, 180f, 90f);
        path.AddArc(bounds.Right - d, bounds.Top, d, d, 270f, 90f);
        path.AddArc(bounds.Right - d, bounds.Bottom - d, d, d, 0f, 90f);
        path.AddArc(bounds.Left, bounds.Bottom - d, d, d, 90f, 90f);
        path.CloseFigure();
        return path;
    }
}
