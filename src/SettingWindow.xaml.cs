/*
 * Hosts the settings dialog and forwards its events to the view model in the DataContext. The
 * constructor starts a keyboard hook of its own that passes each key-down to the view model, and
 * UnHook runs when the window closes, so the hook lasts only as long as the dialog. The view model
 * gets a CloseAction that closes this window, and Language follows the current thread's culture.
 * Focus, text input and button events are passed on, and one button rebuilds the index through a
 * DictionaryModels instance.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using NLog;

namespace RapidDict
{
    /// <summary>
    /// SettingWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class SettingWindow : Window
    {
        /// <summary>
        /// NLog
        /// </summary>
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Created per window and used only by the reindex button.
        /// </summary>
        Model.DictionaryModels dic;

        InterceptKeyboard interceptKeyboardSettings;

        private ViewModel.SettingWindowViewModel Settingvm
        {
            get { return this.DataContext as ViewModel.SettingWindowViewModel; }
        }

        public SettingWindow()
        {
            dic = new Model.DictionaryModels();
            interceptKeyboardSettings = new InterceptKeyboard();
            InitializeComponent();

            interceptKeyboardSettings.KeyDownEvent += InterceptKeyboardSettings_KeyDownEvent;
            interceptKeyboardSettings.Hook();


            // Runs after InitializeComponent, which must have set a SettingWindowViewModel as
            // DataContext; a CloseAction that already exists is kept.
            if (Settingvm.CloseAction == null)
                Settingvm.CloseAction = new Action(() => this.Close());


            // 多言語対応
            Language = System.Windows.Markup.XmlLanguage.GetLanguage(Thread.CurrentThread.CurrentCulture.Name);

        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Polls on a worker thread every 100 ms until the window is active. IsActive is read
            // through the Dispatcher because it belongs to the UI thread, and Settingvm.Loaded
            // then runs back on the UI thread after the await.
            await Task.Run(() =>
            {
                while (!Application.Current.Dispatcher.Invoke(() => IsActive))
                {
                    Thread.Sleep(100);
                }
            });
            Settingvm.Loaded();
        }

        private void InterceptKeyboardSettings_KeyDownEvent(object sender, InterceptKeyboard.OriginalKeyEventArg e)
        {
            Settingvm.InterceptKeyboardSettings_KeyDownEvent(e);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void intervalBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Settingvm.intervalBox_PreviewTextInput(e);
        }

        private void TextBox_GotFocus_1(object sender, RoutedEventArgs e)
        {
            Settingvm.Modifer_GotFocused();
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            Settingvm.Modifer_LostFocused();
        }

        private void TextBox_GotFocus_2(object sender, RoutedEventArgs e)
        {
            Settingvm.Ope_GotFocused();
        }

        private void TextBox_LostFocus_1(object sender, RoutedEventArgs e)
        {
            Settingvm.Ope_LostFocused();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            dic.ReIndex();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            interceptKeyboardSettings.UnHook();
        }

        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            Settingvm.DoubleModifer_GotFocused();
        }

        private void TextBox_LostFocus_2(object sender, RoutedEventArgs e)
        {
            Settingvm.DoubleModifer_LostFocused();
        }
    }
}
