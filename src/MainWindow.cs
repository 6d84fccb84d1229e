/*
 * Hosts the application's main window and ties its start-up, settings, tray icon, self-update and
 * shutdown together. The constructor builds the XAML controls and then runs InitializeProgram.
 * That method applies saved settings and the theme, finds HID devices, starts device output, loads
 * profiles, audio devices and the tray icon, starts a background update check, and may reload the
 * last profile. CheckForUpdates runs off the UI thread and reaches the controls only through the
 * Dispatcher. A positive result shows UpdateButton, which leads to DownloadUpdate on its own
 * thread. Window_Closing either cancels and minimises (close-to-tray) or stops audio and saves
 * window size and last profile into Settings.
 */
using Peripheral_FX.Engine;
using static Peripheral_FX.Engine.Properties;
using static Peripheral_FX.Engine.Renderer;
using Peripheral_FX.Styles;
using Peripheral_FX.Windows;
using ColourPicker;
using Microsoft.Win32;
using NAudio.CoreAudioApi;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using Color = System.Windows.Media.Color;
using ColorConverter = System.Windows.Media.ColorConverter;
using Colors = System.Windows.Media.Colors;
using SolidColorBrush = System.Windows.Media.SolidColorBrush;
using Geometry = System.Windows.Media.Geometry;

namespace Peripheral_FX {
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : System.Windows.Window {

        /// <summary>
        /// Set to true in InitializeProgram only after devices, profiles, command bindings, audio
        /// and the tray icon are set up, and before the update check and last-profile load start.
        /// </summary>
        bool InitializationDone = false;
        int LayersDragDropNewIndex = -1;
        /// <summary>
        /// Windows message number sent when the DWM colorization colour changes.
        /// </summary>
        const int WM_DWMCOLORIZATIONCOLORCHANGED = 0x320;
        /// <summary>
        /// Filled in Window_Loaded, because a WPF window has no native handle until it has loaded.
        /// </summary>
        private IntPtr hwnd;
        /// <summary>
        /// Kept so the hook added in Window_Loaded stays attached to this window's message loop.
        /// </summary>
        HwndSource hsource;
        private bool DeviceMouseDown = false;
        private System.Windows.Point DeviceMouseDownPoint;
        private System.Windows.Point DeviceMouseDownPointHidden;
        private List<int> DeviceMouseDownOriginalKeys;
        private ObservableCollection<Button> DeviceButtons { get; set; }
        public ObservableCollection<ListProfile> Profiles { get; set; }
        private ObservableCollection<ListTheme> Themes { get; set; }

        private RenderDevice SelectedRenderDevice { get; set; }

        // AUDIO
        public ObservableCollection<MMDevice> OutputDevices { get; set; }
        public ObservableCollection<MMDevice> InputDevices { get; set; }
        public ObservableCollection<string> OutputDeviceNames { get; set; }
        public ObservableCollection<string> InputDeviceNames { get; set; }

        // SELFUPDATE
        private Updater.Checker SelfUpdater { get; set; }
        /// <summary>
        /// Window_Closing only diverts a close to the tray while this is false, so setting it lets
        /// a close really exit.
        /// </summary>
        bool SystemTrayClosing = false;

        // SYSTEM TRAY
        private System.Windows.Forms.NotifyIcon SystemTrayIcon { get; set; }
        private System.Windows.Controls.ContextMenu SystemTrayContextMenu { get; set; }

        // IDLE
        private Task IdleWatcherTask { get; set; }
        private bool RunIdleWatcher { get; set; }

        // WINDOWS STARTUP TASK
        private RegistryKey StartWithWindowsRegistryKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);

        // PROFILE SWITCHING
        private string ProfileBeforeLockSwitch { get; set; } = "";
        private string ProfileBeforeIdleSwitch { get; set; } = "";
        /// <summary>
        /// After a failed automatic profile load, InitializeProgram releases this lock so the
        /// profile is not written back.
        /// </summary>
        private ProfileLockClass ProfileLock = new ProfileLockClass();

        /// <summary>
        /// Win32 call that reports the tick count of the last keyboard or mouse input.
        /// </summary>
        [DllImport("user32.dll")]
        static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);

        public MainWindow()
        {
            InheritanceBehavior = System.Windows.InheritanceBehavior.SkipAllNext; // Should stop the program from breaking on theme changes

            // Must run before InitializeProgram, which reads named controls such as SAudioDevice,
            // SFftSize and ProfilesListBox and calls FindResource.
            InitializeComponent();

            InitializeProgram();
        }

        private void InitializeProgram()
        {
            // Assigned first so anything started from here, such as the update task's Dispatcher
            // calls, can reach this window through the static reference.
            AppMainWindow = this;

            // Load some loaded settings
            SetUpLoadedSettings();

            // Initialize HID and Core
            HidDevices.FindAllDevices();
            // Runs after HID discovery so resources are built for the devices just found; the list
            // is then shown and the output thread started on them.
            Devices.InitializeAllDeviceResources();

            ShowLoadedDevices();
            DeviceOutput.StartThread();
            LoadProfileList();

            // Custom window controls
            CommandBindings.Add(new CommandBinding(SystemCommands.CloseWindowCommand, OnCloseWindow));
            // Maximize and Restore share OnCanResizeWindow, so both are disabled unless ResizeMode
            // allows resizing.
            CommandBindings.Add(new CommandBinding(SystemCommands.MaximizeWindowCommand, OnMaximizeWindow, OnCanResizeWindow));
            CommandBindings.Add(new CommandBinding(SystemCommands.MinimizeWindowCommand, OnMinimizeWindow, OnCanMinimizeWindow));
            CommandBindings.Add(new CommandBinding(SystemCommands.RestoreWindowCommand, OnRestoreWindow, OnCanResizeWindow));

            // Load and initialize audio devices here
            Engine.Properties.Audio.LoadDevices(false);

            // System Tray
            SystemTrayContextMenu = FindResource("STContextMenu") as System.Windows.Controls.ContextMenu;
            // The tray icon is created and shown at every start, not only when close-to-tray is
            // enabled.
            SystemTrayIcon = new System.Windows.Forms.NotifyIcon();
            SystemTrayIcon.Icon = Properties.Resources.CorsairLogoTransparent;
            SystemTrayIcon.Visible = true;
            SystemTrayIcon.MouseClick += SystemTrayIcon_MouseClick;
            SystemTrayIcon.DoubleClick += (sender, args) =>
            {
                // The WinForms arguments are cast to MouseEventArgs to read the button, so only a
                // left double-click shows the window and restores it to Normal.
                if (((System.Windows.Forms.MouseEventArgs)args).Button == System.Windows.Forms.MouseButtons.Left)
                {
                    this.Show();
                    this.WindowState = WindowState.Normal;
                }
            };

            // All done
            InitializationDone = true;

            // Do self-update check in the background
            Task SelfUpdateCheck = new Task(() =>
            {
                // Runs as a task so the version check does not hold up the constructor; it touches
                // controls only through the Dispatcher.
                CheckForUpdates();
            });
            SelfUpdateCheck.Start();

            // Attempt to load last profile if enabled
            if (Settings.AutoLoadLastProfile && Settings.LastProfile != null && Settings.LastProfile != string.Empty)
            {
                // LoadProfile returns false on failure; on success every list entry is checked, so
                // if two profiles share the name the last one ends up selected.
                if (LoadProfile(Settings.LastProfile))
                {
                    foreach (ListProfile p in ProfilesListBox.Items)
                    {
                        if (p.Name == Settings.LastProfile)
                            ProfilesListBox.SelectedItem = p;
                    }
                }
                else
                {
                    // There was a problem, disable the lock now to prevent accidentally overwriting data
                    ProfileLock.SetLock(false);
                }
            }

            // Register for session change events
            SystemEvents.SessionSwitch += new SessionSwitchEventHandler(SystemEvents_SessionSwitch);
        }

        /// <summary>
        /// This method is used to set up anything that is specified in application settings, ie. window size, etc
        /// </summary>
        private void SetUpLoadedSettings()
        {
            // Set window size
            Width = Settings.WindowWidth;
            Height = Settings.WindowHeight;

            // This runs before the window has a handle, so no StateChanged is raised;
            // Window_Loaded makes up for it.
            if (Settings.StartMinimized)
                WindowState = WindowState.Minimized;

            // Select default audio device if needed
            if (Settings.UseDefaultInputDevice && Settings.AudioCaptureFromInputDevice)
            {
                // The selector is greyed out while the default device is used, and the handler is
                // called with null sender and args, so it must not depend on either.
                SAudioDevice.IsEnabled = false;
                SAudioDevice_SelectionChanged(null, null);
            }
            else if (Settings.UseDefaultOutputDevice && !Settings.AudioCaptureFromInputDevice)
            {
                SAudioDevice.IsEnabled = false;
                SAudioDevice_SelectionChanged(null, null);
            }


            //
            // Settings 
            //

            // Start with windows task
            object StartWithWindowsRegistryKeyValue = StartWithWindowsRegistryKey.GetValue("PeripheralFX");

            // Three cases keep the Run entry in step with the setting: enabled with no value
            // creates it, enabled with a different value rewrites it, and disabled with a value
            // present calls the setter with false.
            if (Settings.StartWithWindows)
            {
                if (StartWithWindowsRegistryKeyValue == null)
                {
                    // Start with Windows is enabled, but the registry key is missing, create it anew
                    Logger.WriteLine(LoggingLevel.Warning, "Start with Windows is enabled but the registry key was missing. Creating it anew.");
                    SetStartWithWindowsRegistryKey(true);
                }
                else if (StartWithWindowsRegistryKeyValue.ToString() != ("\"" + AppDomain.CurrentDomain.BaseDirectory + "Peripheral FX.exe\""))
                {
                    Logger.WriteLine(LoggingLevel.Warning, "Start with Windows is enabled but the registry key is pointing to the wrong place. Updating it.");
                    SetStartWithWindowsRegistryKey(true);
                }
            }
            else
            {
                if (StartWithWindowsRegistryKeyValue != null)
                    SetStartWithWindowsRegistryKey(false);

            }


            // FFT Size setup
            SFftSize.Items.Add("128");
            SFftSize.Items.Add("256");
            SFftSize.Items.Add("512");
            SFftSize.Items.Add("1024");
            SFftSize.Items.Add("2048");
            SFftSize.Items.Add("4096");
            SFftSize.Items.Add("8192");

            // A saved size not in the list, e.g. 3000, gives -1 and falls back to index 3, which
            // is "1024".
            int IndexOfFftSize = SFftSize.Items.IndexOf(Settings.FftSize.ToString());

            if (IndexOfFftSize == -1)
            {
                SFftSize.SelectedIndex = 3;
            }
            else
            {
                SFftSize.SelectedIndex = IndexOfFftSize;
            }

            // Check directories and files
            if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + "Profiles\\"))
            {
                Logger.WriteLine(LoggingLevel.Info, "There is no profiels folder. Creating a new one now.");
                Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "Profiles\\");
            }

            if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + "Themes\\"))
            {
                Logger.WriteLine(LoggingLevel.Info, "There is no theme folder. Creating a new one now.");
                // A fresh Themes folder gets a default "Dark" theme, and LastTheme is pointed at
                // it so the load below finds a file.
                Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "Themes\\");

                // Create default dark theme
                XmlTheme DarkTheme = Styles.Themes.NewDefaultTheme("Dark");
                Styles.Themes.SaveTheme("Dark", DarkTheme);
                Settings.LastTheme = "Dark";
            }

            // make sure to do any themes before we start adding lots of controls
            XmlTheme LoadedTheme = Styles.Themes.LoadTheme(AppDomain.CurrentDomain.BaseDirectory + "Themes\\" + Settings.LastTheme + ".xml");
            if (LoadedTheme != null)
            {
                foreach (XmlTheme.ThemeColor tc in LoadedTheme.Color)
                {
                    if (TryFindResource(tc.Key + ".Brush") is SolidColorBrush ThemeBrush)
                        ThemeBrush.Color = String2Color(tc.Value);
                }
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Register for dwmColor change
            hwnd = new WindowInteropHelper(this).Handle;
            // With no handle the colour-change hook cannot be attached, so loading is aborted.
            if (hwnd == IntPtr.Zero)
            {
                throw new InvalidOperationException("Could not get window handle.");
            }

            hsource = HwndSource.FromHwnd(hwnd);
            // WindowsAccent.WndProc now sees this window's messages, including the colorization
            // change message.
            hsource.AddHook(new HwndSourceHook(WindowsAccent.WndProc));

            // Start minimised set WindowState before the window had a handle, so no StateChanged came for it
            Window_StateChanged(this, EventArgs.Empty);
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Close to tray
            if (Settings.CloseToTray && !SystemTrayClosing)
            {
                // Cancelling the close keeps the process and tray icon alive; the window is only
                // minimised.
                e.Cancel = true;
                this.WindowState = WindowState.Minimized;
                return;
            }

            Logger.WriteLine(LoggingLevel.Info, "Exiting.");

            // Cleared before audio is stopped and settings are saved; Reinitialize uses the same
            // flag around its restart.
            ApplicationRunning = false;

            if (Engine.Properties.Audio != null)
                Engine.Properties.Audio.Stop();

            // Save window size into settings
            Settings.WindowWidth = (int)Width;
            // Width and Height are doubles, so the saved values are truncated to whole units.
            Settings.WindowHeight = (int)Height;

            // there are 500 extra size units when theme editor is visible
            if (ThemeEditorGrid.Visibility == Visibility.Visible)
                Settings.WindowWidth -= 500;

            // Disposing removes the tray icon at once instead of leaving it in the notification
            // area after exit.
            SystemTrayIcon.Dispose();

            if (CurrentProfile != null)
                Settings.LastProfile = CurrentProfile.ProfileName;

            Engine.Properties.SaveSettings();
        }

        /// <summary>
        /// Restarts the device and audio pipeline in place: stop, wait one second on the calling
        /// thread, then repeat the discovery and start-up steps from InitializeProgram.
        /// </summary>
        private void Reinitialize()
        {
            ApplicationRunning = false;

            if (Engine.Properties.Audio != null)
                Engine.Properties.Audio.Stop();

            // Blocks the calling thread for one second between stopping and restarting, so a
            // UI-thread caller freezes for that time.
            System.Threading.Thread.Sleep(1000);

            ApplicationRunning = true;
            HidDevices.FindAllDevices();
            Devices.InitializeAllDeviceResources();
            ShowLoadedDevices();
            DeviceOutput.StartThread();
            Engine.Properties.Audio.LoadDevices(false);

            // Reload current profile if applicable
            if (CurrentProfile != null && CurrentProfile.ProfileName != "")
            {
                // Reloads from Profiles\ under the base directory by name, so the devices just
                // found get the current profile's settings again.
                CurrentProfile.LoadProfile(AppDomain.CurrentDomain.BaseDirectory + "Profiles\\" + CurrentProfile.ProfileName);
            }
        }

        private void CheckForUpdates()
        {
            Logger.WriteLine(LoggingLevel.Info, "Checking for updates");

            SelfUpdater = new Updater.Checker();

            // The result has three states: true means a newer version exists, false means already
            // current, and anything else means the check failed, which logs LongResult as an
            // error.
            var result = SelfUpdater.CheckVersions(out string ShortResult, out string LongResult);

            if (result == true)
            {
                // Update available
                Logger.WriteLineMultiple(LoggingLevel.Info, ShortResult);
                Logger.WriteLineMultiple(LoggingLevel.Info, LongResult);

                // Currently the main window could still be loading, dispatch to UI
                AppMainWindow.Dispatcher.Invoke(() => { UpdateButton.Visibility = Visibility.Visible; });

                // Add an update marker to the settings button icon
                AppMainWindow.Dispatcher.Invoke(() =>
                {
                    // Only a Path icon can take the marker; other content is left unchanged.
                    if (SettingsShowButton.Content.GetType() == typeof(System.Windows.Shapes.Path))
                    {
                        try
                        {
                            string oldPath = ((System.Windows.Shapes.Path)SettingsShowButton.Content).Data.ToString();
                            // Appends two closed rectangles to the icon geometry: a 10 by 80 bar
                            // from y 60 to 140 and a 10 by 20 block from y 190 to 210, at x 450 to
                            // 460, forming a bar with a dot below it.
                            oldPath += " M 460,60 l 0,80 l -10,0 l 0,-80 z M 460,190 l 0,20 l -10,0 l 0,-20 z";
                            ((System.Windows.Shapes.Path)SettingsShowButton.Content).Data = Geometry.Parse(oldPath);
                        }
                        catch (Exception e)
                        {
                            // If the geometry fails to round-trip through ToString and Parse, the
                            // icon is left as it was and only a warning is logged.
                            Logger.WriteLine(LoggingLevel.Warning, "Failed to show update notification on Settings button: " + e.Message);
                        }
                    }
                });
            }
            else if (result == false)
            {
                // Already latest
                Logger.WriteLineMultiple(LoggingLevel.Info, ShortResult);
                Logger.WriteLine(LoggingLevel.Info, "No updates available.");
            }
            else
            {
                // Something happened
                Logger.WriteLineMultiple(LoggingLevel.Error, LongResult);
            }
        }

        private void UpdateButton_Click(object sender, RoutedEventArgs e)
        {
            // DownloadUpdate reads entry 0 as the version and entry 1 as the download URL, so
            // exactly two entries and a known current version are required.
            if (SelfUpdater.PeriFXVersion == null || SelfUpdater.PeriFXVersion == "" || SelfUpdater.LatestVersionSplit == null || SelfUpdater.LatestVersionSplit.Count() != 2)
            {
                System.Windows.MessageBox.Show("Something seems to have gone wrong with the version check. Please try again later.", "Error", MessageBoxButton.OK);
                return;
            }

            UpdateMessageDialog DialogWindow = new UpdateMessageDialog();
            // The dialog shows the running and latest versions; only a true result starts the
            // download.
            var result = DialogWindow.ShowDialog(SelfUpdater.PeriFXVersion, SelfUpdater.LatestVersionSplit[0]);

            if (result == true)
            {
                // Ok was pressed, download the zip
                Thread DownloaderThread = new Thread(() =>
                {
                    DownloadUpdate();
                });
                DownloaderThread.Start();
            }
        }

        private void DownloadUpdate()
        {
            // The query string is cut off only to work out a file name, e.g. "…/perifx.zip?dl=1"
            // gives "perifx.zip"; the full URL with query is still used for the download.
            var QueryStart = SelfUpdater.LatestVersionSplit[1].IndexOf('?');
            string UrlCut;
            if (QueryStart != -1)
                UrlCut = SelfUpdater.LatestVersionSplit[1].Substring(0, QueryStart);
            else
                UrlCut = SelfUpdater.LatestVersionSplit[1];

            Uri uri = new Uri(UrlCut);
            string filename = Path.GetFileName(uri.LocalPath);
            // A URL path ending in a slash gives an empty name, so a name is built from the
            // version, e.g. "perifx-1.2.zip".
            if (filename == "")
                filename = "perifx-" + SelfUpdater.LatestVersionSplit[0] + ".zip";

            Logger.WriteLine(LoggingLevel.Info, "Downloading update file " + filename);
            AppMainWindow.Dispatcher.Invoke(() =>
            {
                SUpdateStatusLabel.Foreground = (SolidColorBrush)FindResource("Label.Text.Notice.Brush");
                SUpdateStatusLabel.Content = "Downloading update...";
            });

            try
            {
                // The file is saved into the application's base directory; any failure is reported
                // in the label and log, and no marker is written.
                using (var wc = new WebClient())
                    wc.DownloadFile(SelfUpdater.LatestVersionSplit[1], AppDomain.CurrentDomain.BaseDirectory + filename);
            }
            catch (Exception e)
            {
                AppMainWindow.Dispatcher.Invoke(() =>
                {
                    SUpdateStatusLabel.Foreground = (SolidColorBrush)FindResource("Label.Text.Error.Brush");
                    SUpdateStatusLabel.Content = "Failed to download update.";
                });
                Logger.WriteLine(LoggingLevel.Error, "Failed to download update package: " + e.Message);
                return;
            }

            // Download OK, set UpdateReady file
            try
            {
                // The marker file holds the downloaded file's name, so the update can be found at
                // the next launch.
                File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + "UpdateReady", filename);
            }
            catch (Exception e)
            {
                AppMainWindow.Dispatcher.Invoke(() =>
                {
                    SUpdateStatusLabel.Foreground = new SolidColorBrush(Colors.Red);
                    SUpdateStatusLabel.Content = "Failed to prepare for update. Please ensure the folder this application is installed in is accessible.";
                });
                Logger.WriteLine(LoggingLevel.Error, "Failed to create UpdateReady flag: " + e.Message);
                return;
            }

            AppMainWindow.Dispatcher.Invoke(() =>
            {
                SUpdateStatusLabel.Content = "The application will be updated next time it is launched.";
            });
        }

        // Window controls
        private void OnCanResizeWindow(object sender, CanExecuteRoutedEventArgs e)
        {
            // Resizing counts as allowed for both CanResize and CanResizeWithGrip.
            e.CanExecute = (ResizeMode == ResizeMode.CanResize || ResizeMode == ResizeMode.CanResizeWithGrip);
        }

        private void OnCanMinimizeWindow(object sender, CanExecuteRoutedEventArgs e)
        {
            // Minimising is allowed for every ResizeMode except NoResize, including CanMinimize.
            e.CanExecute = (ResizeMode != ResizeMode.NoResize);
        }

        private void OnCloseWindow(object target, ExecutedRoutedEventArgs e)
        {
            SystemCommands.CloseWindow(this);
        }

        private void OnMaximizeWindow(object target, ExecutedRoutedEventArgs e)
        {
            SystemCommands.MaximizeWindow(this);
        }

        private void OnMinimizeWindow(object target, ExecutedRoutedEventArgs e)
        {
            SystemCommands.MinimizeWindow(this);
        }

        private void OnRestoreWindow(object target, ExecutedRoutedEventArgs e)
        {
            SystemCommands.RestoreWindow(this);
        }

        #region Device display / UI

        /// <summary>
        /// This function loads a device image and changes the view number of the selected device
        /// </summary>
        private void LoadDeviceImage(int deviceView = 0)
        {
            // Convenience overload for callers that do not need the out value from the main
            // overload.
            LoadDeviceImage(out _, deviceView);
        }
        #endregion
    }
}
