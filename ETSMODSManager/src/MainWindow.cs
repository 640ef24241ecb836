/*
 * Holds the state of the application's main WPF window and declares the Win32 and DWM functions it
 * calls. The fields keep references to the controls of each page (overview dashboard,
 * installations, exhaust sound banks, truck profiles, fine-tuning and preferences), along with
 * data lists, timers, a system tray icon and a named-pipe client with its reader, writer and
 * connection flags. Lookup tables for overview labels compare keys ordinally with case, while the
 * fine-tuning tables ignore case. The native imports cover symbolic links, window frame and class
 * changes, repainting, and opening, querying, reading and writing another process's memory.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Threading;

internal sealed partial class MainWindow : Window {
    private readonly List<NavigationItemVisual> navigationItems = new List<NavigationItemVisual>();
    private readonly List<NavigationGroupVisual> navigationGroups = new List<NavigationGroupVisual>();
    private TextBlock activePageBreadcrumb;
    private StackPanel preferencesContent;

    private StackPanel overviewContent;
    private TextBlock overviewStatusText;
    private TextBlock overviewHeadlineText;
    private TextBlock overviewDetailText;
    private StackPanel overviewDashboard;
    private TextBlock overviewBankCountValue;
    private TextBlock overviewBankCaption;
    private TextBlock overviewTruckCountValue;
    private TextBlock overviewTruckCaption;
    private TextBlock overviewEventCountValue;
    private TextBlock overviewEventCaption;
    private TextBlock overviewCategoryHeading;
    /// <summary>
    /// The ordinal comparer makes keys case-sensitive, so "Bank" and "bank" would be two separate
    /// entries here and in the other overview dictionaries below.
    /// </summary>
    private readonly Dictionary<string, TextBlock> overviewStatLabels =
        new Dictionary<string, TextBlock>(StringComparer.Ordinal);
    private readonly Dictionary<string, TextBlock> overviewCategoryLabels =
        new Dictionary<string, TextBlock>(StringComparer.Ordinal);
    private readonly Dictionary<string, Border> overviewCategoryFills =
        new Dictionary<string, Border>(StringComparer.Ordinal);
    /// <summary>
    /// Stores a plain double per key, with no range enforced by the type.
    /// </summary>
    private readonly Dictionary<string, double> overviewCategoryRatios =
        new Dictionary<string, double>(StringComparer.Ordinal);
    private readonly Dictionary<string, TextBlock> overviewCategoryCounts =
        new Dictionary<string, TextBlock>(StringComparer.Ordinal);
    private Button overviewPluginFolderButton;
    private Button overviewVersionsButton;
    private StackPanel overviewNoGamePanel;
    private TextBlock overviewNoGameTitle;
    private TextBlock overviewNoGameDescription;
    private Button overviewAddGameButton;
    private StackPanel overviewPluginRemovedPanel;
    private TextBlock overviewGameVersionValue;
    private TextBlock overviewPluginVersionValue;
    private TextBlock overviewPluginPathValue;
    private TextBlock overviewPluginWarningText;
    private Button overviewReinstallButton;
    private Grid installationsContent;
    private Grid exhaustContent;
    private Grid trucksContent;
    private Grid fineTuningContent;
    private StackPanel exhaustBankList;
    private StackPanel truckProfileList;
    private StackPanel truckBankList;
    private TextBlock truckDetailTitle;
    private TextBlock truckDetailId;
    private TextBox truckDetailNameEditor;
    private Button truckRenameButton;
    private Button truckRemoveButton;
    private TextBlock exhaustCountText;
    /// <summary>
    /// A List allows duplicate entries and keeps them in insertion order.
    /// </summary>
    private readonly List<SoundBankInfo> soundBankEntries = new List<SoundBankInfo>();
    /// <summary>
    /// The collection expressions here and the target-typed new() below need a C# 12 compiler, even
    /// though the project targets .NET Framework 4.8.
    /// </summary>
    private readonly List<TruckSoundProfile> truckSoundProfiles = [];
    /// <summary>
    /// Contains on this list uses default string equality, which is case-sensitive, so two IDs that
    /// differ only in case count as different trucks.
    /// </summary>
    private readonly List<string> knownTruckIds = [];
    private string truckHistoryPath;
    private string selectedTruckId;
    private string activeSoundConfigPath;
    private bool soundPackConfigLoaded;
    /// <summary>
    /// Unlike the overview tables, these fine-tuning dictionaries ignore case, so keys differing
    /// only in case map to the same control.
    /// </summary>
    private readonly Dictionary<string, ToggleButton> fineTuningSwitches = new Dictionary<string, ToggleButton>(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, Slider> fineTuningSliders = new Dictionary<string, Slider>(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, TextBlock> fineTuningValueLabels = new Dictionary<string, TextBlock>(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, Button> fineTuningLogButtons = new Dictionary<string, Button>(StringComparer.OrdinalIgnoreCase);
    private Border fineTuningLogSelectionFrame;
    private TranslateTransform fineTuningLogSelectionTransform;
    private Grid fineTuningLogSegments;
    /// <summary>
    /// These three lists are separate, and nothing in their types keeps them the same length or
    /// aligned by index.
    /// </summary>
    private readonly List<TextBlock> fineTuningLogTexts = new List<TextBlock>();
    private readonly List<ScaleTransform> fineTuningLogTextScales = new List<ScaleTransform>();
    private readonly List<DropShadowEffect> fineTuningLogTextGlows = new List<DropShadowEffect>();
    private bool fineTuningLogDragging;
    /// <summary>
    /// This field is not readonly, so any replacement dictionary must again be built with
    /// OrdinalIgnoreCase, or lookups become case-sensitive.
    /// </summary>
    private Dictionary<string, object> fineTuningSettings = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// DispatcherTimer raises Tick on the dispatcher thread, so its handler can touch controls
    /// without marshalling.
    /// </summary>
    private DispatcherTimer fineTuningSaveTimer;
    private bool loadingFineTuning;
    /// <summary>
    /// Qualified in full because importing System.Windows.Forms would make Button, TextBox and
    /// other names ambiguous with their WPF namesakes.
    /// </summary>
    private System.Windows.Forms.NotifyIcon gameSessionTrayIcon;
    private System.Windows.Forms.ContextMenuStrip gameSessionTrayMenu;
    private DispatcherTimer gameSessionTrayMonitor;
    private bool hiddenToGameTray;
    private bool explicitApplicationExit;
    private StackPanel installationsListPanel;
    private TextBlock installationsTitleText;
    private TextBlock installationsDescriptionText;
    private Button installationsRescanButton;
    private Button installationsAddButton;
    private TextBlock installationsRescanSpinner;
    private bool installationsRescanBusy;
    private readonly List<Button> installationActionButtons = new List<Button>();
    /// <summary>
    /// Button derives from DependencyObject, whose Equals is sealed to reference equality, so each
    /// button instance is its own key.
    /// </summary>
    private readonly Dictionary<Button, bool> installationButtonEnabledBeforeRescan = new Dictionary<Button, bool>();
    private Border installationToast;
    private TextBlock installationToastTitle;
    private TextBlock installationToastDetail;
    private DispatcherTimer installationToastTimer;
    private readonly List<GameInstallEntry> installationEntries = new List<GameInstallEntry>();
    /// <summary>
    /// Windows paths are case-insensitive, but Contains on these lists compares case-sensitively,
    /// so the same folder in different casing counts as two paths.
    /// </summary>
    private readonly List<string> manualGamePaths = new List<string>();
    private readonly List<string> ignoredGamePaths = new List<string>();

    private TextBlock preferencesTitle;
    private TextBlock preferencesSubtitle;
    private TextBlock languageSectionTitle;
    private TextBlock languageOptionTitle;
    private TextBlock languageOptionDescription;
    private Button languageButton;
    private TextBlock languageButtonText;
    private ListBox languageList;
    private bool languageScrollHooked;
    private Popup languagePopup;
    private ColumnDefinition sidebarColumn;
    private ColumnDefinition headerSidebarColumn;
    private Border darkContentSurface;
    private Grid navigationHost;
    private Border navigationSelectionFrame;
    private TranslateTransform navigationSelectionTransform;
    private Button developmentLink;
    private ToggleButton compactSidebarSwitch;
    private Button sidebarModeButton;
    private FrameworkElement sidebarModeGlyph;
    private StackPanel footerStatusLabels;
    private TextBlock footerStatusText;
    private TextBlock footerVehicleText;
    private Ellipse footerStatusDot;
    /// <summary>
    /// These strings have no initializer, so each starts as null until assigned.
    /// </summary>
    private string currentGameStatusKey;
    private string currentGameName;
    private string currentGameId;
    private string currentGameBinDirectory;
    private string currentTruckName;
    private string currentTruckGameId;
    private string currentVehicleId;
    private Brush statusBrushReady;
    private Brush statusBrushIdle;
    private Brush statusBrushWaiting;
    private Brush statusBrushAbsent;
    private bool telemetryReadPending;
    private bool telemetrySessionHasVehicle;
    /// <summary>
    /// Holds no data, so its identity is its only meaningful property.
    /// </summary>
    private readonly object pluginPipeGate = new();
    /// <summary>
    /// Disposing pluginPipeReader or pluginPipeWriter also disposes this stream, unless they were
    /// created with leaveOpen.
    /// </summary>
    private NamedPipeClientStream pluginPipe;
    private StreamReader pluginPipeReader;
    private StreamWriter pluginPipeWriter;
    private string pluginPipeGameId;
    private string pluginLatestTruck;
    private string pluginLatestVehicleId;
    /// <summary>
    /// Starts at zero; in the default unchecked context an int wraps to a negative value once it
    /// passes 2,147,483,647.
    /// </summary>
    private int pluginRequestId;
    private bool pluginPipeConnected;
    private bool pluginPipeHelloAccepted;
    /// <summary>
    /// MinValue marks that no start time is stored yet; subtracting it from the current time gives
    /// a span of roughly two thousand years.
    /// </summary>
    private DateTime pluginPipeConnectStarted = DateTime.MinValue;
    private Border footerDivider;
    private DropShadowEffect sidebarModeGlow;
    private StackPanel brandName;
    private TextBlock brandManagerText;
    private TextBlock windowSectionTitle;
    private TextBlock materialTitle;
    private TextBlock materialDescription;
    private TextBlock compactTitle;
    private TextBlock compactDescription;
    private TextBlock motionSectionTitle;
    private TextBlock reduceMotionTitle;
    private TextBlock reduceMotionDescription;
    private Button[] materialButtons;
    private readonly List<TextBlock> materialButtonTexts = new List<TextBlock>();
    private readonly List<ScaleTransform> materialTextScales = new List<ScaleTransform>();
    private readonly List<DropShadowEffect> materialTextGlows = new List<DropShadowEffect>();
    private Border materialSelectionFrame;
    private TranslateTransform materialSelectionTransform;
    private readonly List<Button> materialButtonList = new List<Button>();
    private readonly List<ToggleButton> preferenceSwitches = new List<ToggleButton>();
    private bool compactSidebar;
    private bool reduceMotion;
    private int windowMaterial;
    private DispatcherTimer sidebarAnimation;
    /// <summary>
    /// Keyed by element instance, because DependencyObject compares by reference.
    /// </summary>
    private readonly Dictionary<UIElement, int> pageTransitionTokens = new Dictionary<UIElement, int>();
    private DispatcherTimer gameTelemetryTimer;
    private double sidebarAnimationFrom;
    private double sidebarAnimationTo;
    private DateTime sidebarAnimationStarted;
    private string activeLanguageCode;
    private string windowsLanguageCode;
    private List<LanguageOption> languageOptions;
    private readonly List<string> globalSoundBanks = new List<string>();
    private readonly List<string> disabledGlobalSoundBanks = new List<string>();

    /// <summary>
    /// The Win32 function returns a one-byte BOOLEAN, hence the I1 marshalling. flags is 0 for a
    /// file link, 1 for a directory link, and 2 may be added to allow creating links without
    /// elevation when Windows developer mode is on. On failure, SetLastError lets
    /// Marshal.GetLastWin32Error report the cause.
    /// </summary>
    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    [return: MarshalAs(UnmanagedType.I1)]
    private static extern bool CreateSymbolicLink(string link, string target, int flags);

    /// <summary>
    /// Returns an HRESULT, where 0 means success. value is passed by reference, and size must equal
    /// its byte size, which is 4 for an int.
    /// </summary>
    [DllImport("dwmapi.dll")]
    private static extern int DwmSetWindowAttribute(
        IntPtr hwnd,
        int attribute,
        ref int value,
        int size);

    /// <summary>
    /// Returns an HRESULT; margins of -1 on every side extend the frame over the whole client area.
    /// </summary>
    [DllImport("dwmapi.dll")]
    private static extern int DwmExtendFrameIntoClientArea(
        IntPtr hwnd,
        ref FrameMargins margins);

    /// <summary>
    /// SendMessage is synchronous: it does not return until the target window's procedure has
    /// handled the message.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "SendMessageW")]
    private static extern IntPtr SendMessage(
        IntPtr hwnd,
        int message,
        IntPtr wParam,
        IntPtr lParam);

    /// <summary>
    /// In 32-bit user32 this entry point is not exported, so calling it from a 32-bit process
    /// throws EntryPointNotFoundException. A class change affects every window of that class, and
    /// the previous value is returned, or zero on failure.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "SetClassLongPtrW")]
    private static extern IntPtr SetClassLongPtr(
        IntPtr hwnd,
        int index,
        IntPtr value);

    /// <summary>
    /// Coordinates and sizes are physical pixels, not WPF device-independent units, so they must be
    /// scaled by the DPI factor. insertAfter is ignored when flags include SWP_NOZORDER.
    /// </summary>
    [DllImport("user32.dll")]
    private static extern bool SetWindowPos(
        IntPtr hwnd,
        IntPtr insertAfter,
        int x,
        int y,
        int width,
        int height,
        uint flags);

    /// <summary>
    /// Passing IntPtr.Zero for both updateRect and updateRegion targets the whole client area, and
    /// the flags choose between invalidating and painting at once.
    /// </summary>
    [DllImport("user32.dll")]
    private static extern bool RedrawWindow(
        IntPtr hwnd,
        IntPtr updateRect,
        IntPtr updateRegion,
        uint flags);

    /// <summary>
    /// If the window's update region is not empty, this sends WM_PAINT straight to the window
    /// procedure, bypassing the message queue.
    /// </summary>
    [DllImport("user32.dll")]
    private static extern bool UpdateWindow(IntPtr hwnd);

    /// <summary>
    /// Blocks until the compositor finishes its next pass and returns an HRESULT, so calling it on
    /// the UI thread stalls rendering for about one frame.
    /// </summary>
    [DllImport("dwmapi.dll")]
    private static extern int DwmFlush();

    /// <summary>
    /// access is a bitwise OR of PROCESS_ rights. Returns zero on failure, and then
    /// Marshal.GetLastWin32Error tells why (5 is access denied). The handle must be closed with
    /// CloseHandle.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern IntPtr OpenProcess(
        uint access,
        bool inheritHandle,
        int processId);

    /// <summary>
    /// Describes the region that contains address and returns the number of bytes written to
    /// buffer, zero past the last region. The struct layout is the 64-bit one, so this needs a
    /// 64-bit process.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern IntPtr VirtualQueryEx(
        IntPtr process,
        IntPtr address,
        out MemoryBasicInformation buffer,
        IntPtr length);

    /// <summary>
    /// The byte array is pinned, so the bytes copied by the call land in it. Returns false when
    /// any part of the range can't be read.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool ReadProcessMemory(
        IntPtr process,
        IntPtr address,
        [Out] byte[] buffer,
        IntPtr size,
        out IntPtr bytesRead);

    /// <summary>
    /// The handle needs PROCESS_VM_WRITE and PROCESS_VM_OPERATION.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool WriteProcessMemory(
        IntPtr process,
        IntPtr address,
        byte[] buffer,
        IntPtr size,
        out IntPtr bytesWritten);

    /// <summary>
    /// Each handle from OpenProcess must be closed exactly once; closing it a second time is
    /// invalid and may close an unrelated handle that reused the value.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool CloseHandle(IntPtr handle);
}
