/*
 * View model for a license window, bound through reactive properties for the key text box, status
 * label and colour, and the enabled state of each button. Commands route clicks to async handlers
 * that call the shared LicenseOperator instance and show message boxes. Loaded sets the starting
 * label in three steps: a local check, then the Si.la flag, then a server answer that can override
 * that flag. The activate and deactivate handlers disable both buttons while they await the model,
 * and re-enable them afterwards.
 */
using System;
using Reactive.Bindings;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using RapidDict.Model;
using System.Reactive.Disposables;
using Reactive.Bindings.Extensions;

using NLog;

using RapidDict.Variable;

namespace RapidDict.ViewModel
{
    /// <summary>
    /// PropertyChanged is raised only through NotifyPropertyChanged; the ReactiveProperty members
    /// send their own change notifications to bindings.
    /// </summary>
    internal class LicenseWindowViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        public void NotifyPropertyChanged(string PropertyName)
        {
            PropertyChangedEventArgs e = new(PropertyName);
            PropertyChanged?.Invoke(this, e);
        }

        /// <summary>
        /// LaBox holds the key sent to activation and deactivation; a null or empty value skips the
        /// model call entirely.
        /// </summary>
        public ReactiveProperty<string> LaBox { get; set; }
        public ReactiveProperty<string> StatusLabel { get; set; }
        public ReactiveProperty<Brush> StatusForeground { get; set; }
        /// <summary>
        /// One LicenseOperator instance is shared by the activation, deactivation, connection check
        /// and Loaded paths.
        /// </summary>
        public LicenseOperator lmodel = new();
        public ReactiveProperty<bool> ActivateButtonIsEnable { get; set; }
        public ReactiveProperty<bool> DeactivateButtonIsEnable { get; set; }
        public ReactiveProperty<bool> ConnectionCheckButtonIsEnable { get; set; }

        /// <summary>
        /// Collects every reactive property and command subscription created in the constructor so
        /// they can be released together.
        /// </summary>
        private CompositeDisposable disposables = new();
        public ReactiveCommand ActivateButton { get; } = new();
        public ReactiveCommand DeactivateButton { get; } = new();
        public ReactiveCommand CloseButton { get; } = new();
        public ReactiveCommand ConnectionCheckButton { get; } = new();
        
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public LicenseWindowViewModel()
        {
            LaBox = new ReactiveProperty<string>().AddTo(disposables);
            StatusLabel = new ReactiveProperty<string>().AddTo(disposables);
            StatusForeground = new ReactiveProperty<Brush>().AddTo(disposables);
            ActivateButtonIsEnable = new ReactiveProperty<bool>().AddTo(disposables);
            DeactivateButtonIsEnable = new ReactiveProperty<bool>().AddTo(disposables);
            ConnectionCheckButtonIsEnable = new ReactiveProperty<bool>().AddTo(disposables);

            // Each Execute on a command runs its handler; the async handlers start on the call and
            // continue after their awaits.
            ActivateButton.Subscribe(OnClick_ActivateButton).AddTo(disposables);
            DeactivateButton.Subscribe(OnClick_DeactivateButton).AddTo(disposables);
            CloseButton.Subscribe(OnClick_CloseButton).AddTo(disposables);
            ConnectionCheckButton.Subscribe(OnClick_ConnectionCheckButton).AddTo(disposables);

            // Starting state before Loaded runs: unauthenticated label in black, with activate and
            // deactivate enabled. The connection check flag stays at its default of false until
            // Loaded sets it.
            StatusLabel.Value = "未 認 証";
            ActivateButtonIsEnable.Value = true;
            DeactivateButtonIsEnable.Value = true;
            StatusForeground.Value = Brushes.Black;
        }



        

        /// <summary>
        /// async void lets the command subscription start this handler. The try/catch is the only
        /// place its exceptions are handled, because no caller awaits it.
        /// </summary>
        public async void OnClick_ActivateButton()
        {
            try
            {
                // Both buttons are disabled for the duration of the await, so a second click
                // cannot start another request on the same model.
                ActivateButtonIsEnable.Value = false;
                DeactivateButtonIsEnable.Value = false;
                logger.Info("[LicenseVMActivate] start.");
                // With an empty key no request is made, the buttons are re-enabled and the label
                // keeps its previous text.
                if (string.IsNullOrEmpty(LaBox.Value) == false)
                {
                    if (await lmodel.ActivateLicenseMain(LaBox.Value) == true)
                    {
                        StatusLabel.Value = "認 証 済";
                        StatusForeground.Value = Brushes.Blue;
                        logger.Info("[LicenseVMActivate] Activated.");
                        MessageBox.Show("認証されました。", "認証済み", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                        // A false result resets the label to unauthenticated, even if it
                        // previously showed authenticated.
                        StatusLabel.Value = "未 認 証";
                        StatusForeground.Value = Brushes.Black;
                        logger.Info("[LicenseVMActivate] Deactivated.");
                    }
                }
                ActivateButtonIsEnable.Value = true;
                DeactivateButtonIsEnable.Value = true;
            }
            catch (Exception e)
            {
                // Only the exception message is logged; the stack trace is not.
                logger.Error("[LicenseVMActivate]" + e.Message);
            }

        }

        /// <summary>
        /// Same flow as activation, except that a false result changes nothing on screen and shows
        /// no message.
        /// </summary>
        public async void OnClick_DeactivateButton()
        {
            try
            {
                ActivateButtonIsEnable.Value = false;
                DeactivateButtonIsEnable.Value = false;
                if (string.IsNullOrEmpty(LaBox.Value) == false)
                {
                    if (await lmodel.DeactivateLicenseMain(LaBox.Value) == true)
                    {
                        StatusLabel.Value = "未 認 証";
                        StatusForeground.Value = Brushes.Black;
                        logger.Info("[LicenseVMDeActivateButton] Deactivated.");
                        MessageBox.Show("本PCの認証を削除しました。", "処理成功", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
                ActivateButtonIsEnable.Value = true;
                DeactivateButtonIsEnable.Value = true;
            }
            catch (Exception e)
            {
                logger.Error("[LicenseVMDeActivateButton]" + e.Message);
            }

        }

        public void OnClick_CloseButton()
        {

        }

        /// <summary>
        /// The Con result is mapped to one of four dialogs, with any value other than DISCON, OK or
        /// ERR falling to the last branch. The button is re-enabled only after the dialog is
        /// closed, because MessageBox.Show blocks until then.
        /// </summary>
        public async void OnClick_ConnectionCheckButton()
        {
            ConnectionCheckButtonIsEnable.Value = false;
            Con c = await lmodel.CheckServer();
            logger.Info("[LicenseVM chekcServer] start.");
            if (c == Con.DISCON)
            {
                MessageBox.Show("サーバーとの通信を確認できませんでした。\n\rネットワーク接続をご確認ください。", "エラー", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else if (c == Con.OK)
            {
                MessageBox.Show("サーバーとの通信に成功しました。認証可能です。\n\r", "成功", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else if (c == Con.ERR)
            {
                MessageBox.Show("何かしらの理由でサーバーからの応答内容を確認できませんでした。\n\r", "エラー", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
            {
                MessageBox.Show("不明なエラーです。サーバー接続チェックが完了できませんでした。\n\r", "エラー", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            ConnectionCheckButtonIsEnable.Value = true;
            logger.Info("[LicenseVM chekcServer] ret:" + c.ToString());
        }

        /// <summary>
        /// Enables all three buttons first, so they are usable even when the local check returns
        /// early. Any exception is caught and logged here.
        /// </summary>
        public async void Loaded()
        {
            try
            {
                ActivateButtonIsEnable.Value = true;
                DeactivateButtonIsEnable.Value = true;
                ConnectionCheckButtonIsEnable.Value = true;

                // The local check runs before any server call. A NAK result shows the
                // invalidation message and returns, so the status label and the server check below
                // are skipped.
                Ans c = lmodel.LocalLicenseChecker();
                //定義されていない場合
                if (c == Ans.NAK)
                {
                    MessageBox.Show("不正操作が検出されたためライセンスは無効になりました。", "無 効", MessageBoxButton.OK, MessageBoxImage.Error);

                    return;
                }
                // Once the local check has passed, the Si.la flag sets a provisional label that
                // the server answer below may replace.
                if (Si.la == true)
                {
                    StatusLabel.Value = "認 証 済";
                    StatusForeground.Value = Brushes.Blue;
                }
                else
                {
                    StatusLabel.Value = "未 認 証";
                    StatusForeground.Value = Brushes.Black;
                }
                // The flag is logged before the server call, so the log records both the local and
                // the server view of the state.
                logger.Info("[LicenseVM Loaded] Si.la:" + Si.la.ToString());

                // The server answer overrides the label just set from the local flag. ERR and NON
                // both show unauthenticated, NAK shows invalid in red, ACK shows authenticated,
                // and any other value leaves the earlier label as it is.
                c = await lmodel.CheckLicenseMain();
                if (c == Ans.ERR || c == Ans.NON)
                {
                    StatusLabel.Value = "未 認 証";
                    StatusForeground.Value = Brushes.Black;
                }
                //定義されていない場合
                else if (c == Ans.NAK)
                {
                    StatusLabel.Value = "無  効";
                    StatusForeground.Value = Brushes.Red;
                }
                else if (c == Ans.ACK)
                {
                    StatusLabel.Value = "認 証 済";
                    StatusForeground.Value = Brushes.Blue;
                }
                // The server answer is logged whichever branch ran, including values that left the
                // label unchanged.
                logger.Info("[LicenseVM Loaded] ans:" + c.ToString());
            }
            catch (Exception s)
            {
                logger.Error("[LicenseVM Loaded] " + s.Message);
            }


        }
    }
}
