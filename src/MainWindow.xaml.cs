/*
 * Runs a search window that stays hidden until a global key gesture is seen, then copies text
 * through the model, shows itself and searches. A keyboard hook is installed in the constructor
 * and removed on Closed. Its key-down events arm flags on the shared model or a double-tap flag.
 * Its key-up events check those flags, show the window and start the search, and every key release
 * clears the flags. Closing only hides the window, while the tray menu handlers reopen it, show
 * dialogs or shut the application down. Size changes are written back to Si and reapplied on each
 * show.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Diagnostics;
using System.Windows;
using NLog;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using RapidDict.ViewModel;
using RapidDict.Model;
using RapidDict.Variable;

namespace RapidDict
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Shared with the view model: its _windowsKey and _formVisible flags are written by the
        /// key-down handler and read and cleared by the key-up handler.
        /// </summary>
        readonly MainWindowModel model;

        /// <summary>
        /// System-wide keyboard hook, active from the constructor's Hook() call until UnHook() in
        /// MainWindow1_Closed.
        /// </summary>
        readonly InterceptKeyboard interceptKeyboard = new InterceptKeyboard();
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Text returned by the model's copy step on the last activation, which becomes the search
        /// text.
        /// </summary>
        private string clipBoard = string.Empty;
        /// <summary>
        /// Time of the double-tap key press that started the current tap pair; the key-down handler
        /// compares the gap to it against ctrlSpan.
        /// </summary>
        private DateTime time = DateTime.Now;
        /// <summary>
        /// Maximum gap for a double tap. It starts at 300 ms and is replaced from
        /// Si.doubleTapInterval on every key release, so the configured value takes effect only
        /// after the first key-up.
        /// </summary>
        private TimeSpan ctrlSpan = new TimeSpan(0, 0, 0, 0, 300);

        public MainWindow()
        {
            InitializeComponent();
            // Depends on InitializeComponent having set DataContext to a MainWindowViewModel;
            // otherwise MainVM is null and this line throws.
            model = MainVM.model;

            interceptKeyboard.KeyDownEvent += InterceptKeyboard_KeyDownEvent;
            interceptKeyboard.KeyUpEvent += InterceptKeyboard_KeyUpEvent;
            interceptKeyboard.Hook();
            this.KeyUp += new KeyEventHandler(OnPreviewKeyUp);
            this.KeyDown += new KeyEventHandler(OnPreviewKeyDown);
            // Restores the size that MainWindow1_SizeChanged saved.
            this.Width = Si.window_width;
            this.Height = Si.window_height;
            // Starts out of the taskbar; SetWindowState and the tray handlers add it back whenever
            // the window is shown.
            this.ShowInTaskbar = false;
        }


        /// <summary>
        /// Limits and step for the zoom buttons. The limit is checked against the current factor
        /// before the step is applied, so the result can pass a limit by up to one step.
        /// </summary>
        const double maxZoomLevel = 5f;
        const double minZoomLevel = 0.25f;
        const double zoomSpan = 0.2;

        private void Notify_Active_Click_1(object sender, RoutedEventArgs e)
        {
            // Tray menu entry that brings the window back, without focusing the combo box or
            // reloading the web view as SetWindowState does.
            this.Show();
            this.WindowState = WindowState.Normal;
            this.Activate();
            this.ShowInTaskbar = true;
        }

        private void Notify_License_1(object sender, RoutedEventArgs e)
        {
            LicenseChecker li = new LicenseChecker();
            li.ShowDialog();
            return;
        }

        private void Notify_Setting_1(object sender, RoutedEventArgs e)
        {
            SettingWindow settingWindow = new SettingWindow();
            settingWindow.ShowDialog();
        }
        private void Notify_Help_1(object sender, RoutedEventArgs e)
        {
            try
            {
                string fileName = "help-Rapiddict.pdf";
                if (File.Exists(fileName))
                {
                    // The relative path is resolved against the process's current directory, and a
                    // missing file does nothing and shows no message. UseShellExecute lets the
                    // shell open the PDF with its associated program.
                    Process.Start(new ProcessStartInfo(fileName) { UseShellExecute = true });
                }
            }
            catch
            {
                _ = MessageBox.Show("ヘルプファイルの起動に失敗しました。", "失敗", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }
        private void Notify_Exit_1(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Null when DataContext is not a MainWindowViewModel; every MainVM call below assumes it
        /// is set.
        /// </summary>
        private MainWindowViewModel MainVM { get { return this.DataContext as MainWindowViewModel; } }


        /// <summary>
        /// 特定のキーが押されたときに画面表示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void InterceptKeyboard_KeyUpEvent(object sender, InterceptKeyboard.OriginalKeyEventArg e)
        {
            try
            {
                ctrlSpan = new TimeSpan(0, 0, 0, 0, Si.doubleTapInterval);
                // Runs on every key release. It proceeds when the released key is the operation or
                // modifier key and key-down set both model flags, or when a double tap was
                // detected. Example: holding the modifier and pressing the operation key sets both
                // flags, and releasing either key opens the window. Releasing the modifier first
                // clears the flags in finally, so the modifier must stay held.
                if (((KeyInterop.KeyFromVirtualKey(e.KeyCode) == Si.operation_key ||
                    KeyInterop.KeyFromVirtualKey(e.KeyCode) == Si.modifier_key) &&
                        (model._windowsKey && model._formVisible)) || isAcitvateDoubleClick)
                {

                    logger.Info($"Key captured. keycode_win: {model._windowsKey} keycode_op: {model._formVisible}" +
                        $"double_click:{isAcitvateDoubleClick}");

                    // The hook handlers are detached while the copy and the window show run and
                    // are reattached before the search, so key events raised during those steps do
                    // not reach them.
                    this.interceptKeyboard.KeyUpEvent -= new InterceptKeyboard.KeyEventHandler(InterceptKeyboard_KeyUpEvent);
                    this.interceptKeyboard.KeyDownEvent -= new InterceptKeyboard.KeyEventHandler(InterceptKeyboard_KeyDownEvent);

                    clipBoard = model.CopyToClipBoard();
                    SetWindowState(true);

                    this.interceptKeyboard.KeyUpEvent += new InterceptKeyboard.KeyEventHandler(InterceptKeyboard_KeyUpEvent);
                    this.interceptKeyboard.KeyDownEvent += new InterceptKeyboard.KeyEventHandler(InterceptKeyboard_KeyDownEvent);

                    MainVM.ComboText.Value = clipBoard;

                    // IsNullOrWhiteSpace alone already covers null and empty. Blank text shows the
                    // blank view and hides the radio images instead of searching.
                    if (string.IsNullOrEmpty(MainVM.ComboText.Value) || string.IsNullOrWhiteSpace(MainVM.ComboText.Value))
                    {
                        MainVM.ShowBlank();
                        MainVM.HiddenRadioImageAll();
                    }
                    else
                    {
                        // The finally block runs only after this search completes, so the flags
                        // keep their values until then.
                        await MainVM.Search();
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message);
            }
            finally
            {
                // Runs on every key release, matched or not, so a half-finished gesture is
                // discarded as soon as any key goes up.
                model._windowsKey = false;
                model._formVisible = false;
                isAcitvateDoubleClick = false;
            }
        }

        /// <summary>
        /// 特定のキーが押されたときに画面表示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InterceptKeyboard_KeyDownEvent(object sender, InterceptKeyboard.OriginalKeyEventArg e)
        {
            try
            {
                // In single-key mode, pressing the modifier key arms the first stage of the
                // gesture.
                if (Si.single_modifier_key_radio &&
                    KeyInterop.KeyFromVirtualKey(e.KeyCode) == Si.modifier_key)
                {
                    model._windowsKey = true;
                }

                if (Si.single_modifier_key_radio)
                {
                    // && binds tighter than ||, so _formVisible is set in two cases: the first
                    // stage is armed and the operation key is pressed, or the modifier key is
                    // pressed with a key code from 112 to 135 whether or not the first stage is
                    // armed.
                    if (model._windowsKey &&
                    KeyInterop.KeyFromVirtualKey(e.KeyCode) == Si.operation_key ||
                            KeyInterop.KeyFromVirtualKey(e.KeyCode) == Si.modifier_key &&
                            112 <= e.KeyCode && e.KeyCode <= 135)
                    {
                        model._formVisible = true;
                    }
                }

                //ダブルタップした際にアプリ起動
                if (Si.double_modifier_key_radio &&
                    KeyInterop.KeyFromVirtualKey(e.KeyCode) == Si.double_modifier_key)
                {
                    // A press counts as a double tap only if it comes more than 80 ms and less
                    // than ctrlSpan after the recorded time. Example with 300 ms: presses 200 ms
                    // apart set the flag, while presses 50 ms or 400 ms apart record the new press
                    // as the start of a pair. time is not updated on success, so a further press
                    // still inside the window also qualifies.
                    if (DateTime.Now - time < ctrlSpan && new TimeSpan(0, 0, 0, 0, 80) < DateTime.Now - time)
                    {
                        logger.Info("Double tapped key:" + Si.double_modifier_key.ToString());
                        isAcitvateDoubleClick = true;
                    }
                    else
                    {
                        time = DateTime.Now;
                        isAcitvateDoubleClick = false;
                    }
                }

                // Escape hides the window even when it lacks focus, because this handler is driven
                // by the global hook.
                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.Escape)
                {
                    this.SetWindowState(false);
                }

            }
            catch (Exception ivex)
            {
                logger.Error(ivex.Message ?? "");
            }

        }

        private void MainWindow1_Closing(object sender, CancelEventArgs e)
        {
            // Cancelling turns a close into a hide, so the window and its hook stay alive;
            // Notify_Exit_1 ends the application instead.
            e.Cancel = true;
            this.SetWindowState(false);
        }

        private void MainWindow1_Loaded(object sender, RoutedEventArgs e)
        {
            MainVM.Loaded();

        }

        private void MainWindow1_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Saves the current size so the constructor and SetWindowState can reapply it.
            Si.window_height = this.Height;
            Si.window_width = this.Width;
        }

        private void SetWindowState(bool showFlag)
        {
            try
            {
                if (showFlag)
                {
                    // The window is shown, restored and activated before focus moves to the combo
                    // box. The saved size is reapplied and the web view reloaded on each show.
                    this.Show();
                    this.WindowState = WindowState.Normal;
                    this.Activate();
                    this.OutlinedComboBox.Focus();
                    this.Width = Si.window_width;
                    this.Height = Si.window_height;
                    this.ShowInTaskbar = true;
                    this.webView.Reload();
                }
                else
                {
                    // Minimizing and hiding keep the window object alive for the next activation.
                    this.WindowState = WindowState.Minimized;
                    this.Visibility = Visibility.Hidden;
                    this.ShowInTaskbar = false;
                }
                logger.Info("showflag:" + showFlag);

            }
            catch (Exception e)
            {
                logger.Error(e.Message);

            }

        }

        /// <summary>
        /// 拡大ボタン
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                var zoom = this.webView.ZoomFactor;
                // Example: from 1.0, each click adds 0.2. Because the check uses the factor before
                // the step, a click at 4.9 still goes to about 5.1.
                if (this.webView.ZoomFactor < maxZoomLevel)
                {
                    this.webView.ZoomFactor = zoom + zoomSpan;
                    logger.Info("[ZoomIn] zoom:" + zoom);
                }
            }
            catch (Exception ex)
            {
                logger.Error($"[ZoomIn] {ex.Message}");
            }
        }

        /// <summary>
        /// 縮小ボタン
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                double zoom = this.webView.ZoomFactor;
                // Example: from 1.0, clicks give 0.8, 0.6, 0.4 and then about 0.2. After that, 0.2
                // is not above 0.25 and further clicks do nothing.
                if (minZoomLevel < this.webView.ZoomFactor)
                {
                    this.webView.ZoomFactor = zoom - zoomSpan;
                    logger.Info("[ZoomOut] zoom:" + zoom);
                }
            }
            catch (Exception ex)
            {
                logger.Error($"[ZoomOut] {ex.Message}");
            }
        }


        private void OnPreviewKeyUp(object sender, KeyEventArgs e)
        {
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        private void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
        }

        private void MainWindow1_Closed(object sender, EventArgs e)
        {
            // Removes the system-wide hook installed in the constructor.
            this.interceptKeyboard.UnHook();
        }


        private void ChromeBrowser_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }


        private void DictRadioChanged(object sender, RoutedEventArgs e)
        {
            MainVM.OnChangedDictRadio();
        }

        /// <summary>
        /// Set by the key-down handler on a detected double tap; the next key release consumes it
        /// and clears it.
        /// </summary>
        private bool isAcitvateDoubleClick = false;

        private void OutlinedComboBox_DropDownClosed(object sender, EventArgs e)
        {
            MainVM.OnChange_ComboItem();
        }

        public void TrayDoubleClick(object sender, RoutedEventArgs e)
        {

            this.Show();
            this.WindowState = WindowState.Normal;
            this.Activate();
            this.ShowInTaskbar = true;
        }

        private void OutlinedComboBox_GotFocus(object sender, RoutedEventArgs e)
        {
            MainVM.OnGotFocus();
        }

        private void OutlinedComboBox_TextChanged_1(object sender, TextChangedEventArgs e)
        {
            // Text edits call the same view-model method as gaining focus.
            MainVM.OnGotFocus();
        }
    }
}
