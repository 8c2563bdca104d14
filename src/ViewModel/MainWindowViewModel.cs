/*
 * View model for a dictionary lookup window. Button commands are subscribed in the constructor and
 * routed to handler methods. A search starts one background task per enabled dictionary setting.
 * Each task queries the dictionary, turns the hits into HTML, writes a temp file and records its
 * path in the shared dictResult history, keyed by word and then by dictionary. Back/forward, combo
 * changes and radio changes only re-read that history. Three groups of properties drive the radio
 * buttons: DictRadio* holds the selection, IsEnableDictRadio* whether a radio can be clicked, and
 * RadioImageVisible* whether a dictionary has hits for the current word.
 */
using NLog;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using RapidDict.Model;
using RapidDict.Variable;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Reactive.Linq;
using System.Windows.Data;
using System.Threading;
using static RapidDict.Model.SettingWindowsModel;
using Microsoft.Win32;
using System.Reactive.Disposables;
using System.ComponentModel;

namespace RapidDict.ViewModel
{
    public class MainWindowViewModel : INotifyPropertyChanged
    {
        private static readonly NLog.Logger logger = LogManager.GetCurrentClassLogger();

        internal MainWindowModel model = new MainWindowModel();
        private ManageHtml Html = new ManageHtml();
        private ManageTempFile Tempf = new ManageTempFile();
        private DictionaryModels dictModel = new DictionaryModels();
        private SettingWindowsModel SettingModel = new SettingWindowsModel();
        /// <summary>
        /// Holds the state the handlers share. history maps word, then dictionary, to the temp HTML
        /// path, and comboStack holds the words behind the combo box. The constructor replaces this
        /// initial instance, and the search tasks write to it from worker threads through UpdateDR.
        /// </summary>
        public DictionaryResult dictResult = new DictionaryResult();

        /// <summary>
        /// 検索前にキャンセルするための部品
        /// </summary>
        private CancellationTokenSource? tokenSource;

        /// <summary>
        /// 検索前にキャンセルするための部品
        /// </summary>
        private CancellationToken token;

        #region プロパティ

        /// <summary>
        /// Backing field for ComboList. SetWebBrowser points it at dictResult.comboStack, so both
        /// names refer to the same collection.
        /// </summary>
        private ReactiveCollection<string> _combolist;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The setter raises PropertyChanged, so assigning a new collection makes the combo box
        /// rebind to it.
        /// </summary>
        public ReactiveCollection<string> ComboList
        {
            get
            {
                return _combolist;
            }
            set
            {
                _combolist = value;
                NotifyPropertyChanged("ComboList");
            }
        }

        /// <summary>
        /// Raises PropertyChanged with the given name as passed, with no check that such a property
        /// exists.
        /// </summary>
        public void NotifyPropertyChanged(string PropertyName)
        {
            var e = new PropertyChangedEventArgs(PropertyName);
            PropertyChanged?.Invoke(this, e);
        }
        /// <summary>
        /// Path of the page the browser shows. Most handlers set it to the path that
        /// Tempf.MakeTempFile returns for HTML built by Html.
        /// </summary>
        public ReactiveProperty<string> BrowserAddress { get; private set; } = new ReactiveProperty<string>();
        public ReactiveCommand PushSearchButton { get; } = new ReactiveCommand();
        public ReactiveCommand SettingButton { get; } = new ReactiveCommand();
        public ReactiveCommand GoBackButton { get; } = new ReactiveCommand();
        public ReactiveCommand FowardButton { get; } = new ReactiveCommand();
        public ReactiveCommand HelpButton { get; } = new ReactiveCommand();
        public ReactiveCommand NotifyIconDoubleClick_Command { get; } = new ReactiveCommand();
        /// <summary>
        /// Set false while Search runs. Search's outer finally and OnGotFocus set it back to true.
        /// </summary>
        public ReactiveProperty<bool> CanPush { get; private set; } = new ReactiveProperty<bool>(true);
        /// <summary>
        /// Selected dictionary radios. ReturnRadioDictEnum reads them in the fixed order Ejdict,
        /// Eijiro, Waeijiro, Ryakugoro, Reijiro, so the first true flag wins even if more than one
        /// is set. The constructor selects Eijiro.
        /// </summary>
        public ReactivePropertySlim<bool> DictRadioEijiro { get; } = new ReactivePropertySlim<bool>(false);
        public ReactivePropertySlim<bool> DictRadioWaeijiro { get; } = new ReactivePropertySlim<bool>(false);
        public ReactivePropertySlim<bool> DictRadioRyakugoro { get; } = new ReactivePropertySlim<bool>(false);
        public ReactivePropertySlim<bool> DictRadioReijiro { get; } = new ReactivePropertySlim<bool>(false);
        public ReactivePropertySlim<bool> DictRadioEjdict { get; } = new ReactivePropertySlim<bool>(false);
        /// <summary>
        /// Hit markers beside the radios, shown when that dictionary has results for the current
        /// word. There is no marker for Ejdict.
        /// </summary>
        public ReactiveProperty<Visibility> RadioImageVisibleEijiro { get; } = new ReactiveProperty<Visibility>(Visibility.Hidden);
        public ReactiveProperty<Visibility> RadioImageVisibleWaeijiro { get; } = new ReactiveProperty<Visibility>(Visibility.Hidden);
        public ReactiveProperty<Visibility> RadioImageVisibleReijiro { get; } = new ReactiveProperty<Visibility>(Visibility.Hidden);
        public ReactiveProperty<Visibility> RadioImageVisibleRyakugoro { get; } = new ReactiveProperty<Visibility>(Visibility.Hidden);
        /// <summary>
        /// Whether each radio can be clicked. There is no flag for Ejdict; SetDictRadio disables
        /// these four when EJdict is in use.
        /// </summary>
        public ReactiveProperty<bool> IsEnableDictRadioEijiro { get; private set; } = new ReactiveProperty<bool>(true);
        public ReactiveProperty<bool> IsEnableDictRadioWaeijiro { get; private set; } = new ReactiveProperty<bool>(true);
        public ReactiveProperty<bool> IsEnableDictRadioRyakugoro { get; private set; } = new ReactiveProperty<bool>(true);
        public ReactiveProperty<bool> IsEnableDictRadioReijiro { get; private set; } = new ReactiveProperty<bool>(true);
        /// <summary>
        /// Text of the search box. It starts as an empty string, so the null checks in Search and
        /// OnChangedDictRadio do not trigger at start-up.
        /// </summary>
        public ReactiveProperty<string> ComboText { get; set; } = new ReactiveProperty<string>(string.Empty);

        #endregion プロパティ

        #region イベント

        /// <summary>
        /// NotifyIconをダブルクリックしたときのイベント
        /// </summary>
        public void OnClick_NotifyIconDoubleClick_Command()
        {
            // Only writes a log line; the window's state is not changed here.
            logger.Info("DoubleClicked.");
        }

        /// <summary>
        /// 検索ボタンを押したら辞書検索のメイン処理
        /// </summary>
        public async void OnClick_SearchButton()
        {
            // 検索窓が空だったら何もしない
            if (string.IsNullOrEmpty(ComboText.Value) || string.IsNullOrWhiteSpace(ComboText.Value))
            {
                // IsNullOrWhiteSpace also covers null and empty, so input such as "   " never
                // starts a search.
                return;
            }
            // The result is discarded because Search sets BrowserAddress and the radios itself.
            await Search();
        }
        /// <summary>
        /// Collects the command subscriptions and DetaileBox so they can be disposed together.
        /// </summary>
        CompositeDisposable disposables = new CompositeDisposable();
        /// <summary>
        /// Created in the constructor and set from Si.detailBox in Loaded.
        /// </summary>
        public ReactiveProperty<bool> DetaileBox { get; set; }
        /// <summary>
        /// Wires each command to its handler, then builds an empty dictResult (empty history, empty
        /// comboStack, empty word). The comboStack must exist before collection synchronization is
        /// enabled on it. After that it shows the initial page and selects Eijiro.
        /// </summary>
        public MainWindowViewModel()
        {
            PushSearchButton.Subscribe(OnClick_SearchButton).AddTo(disposables);
            SettingButton.Subscribe(OnClick_SettingButton).AddTo(disposables);
            GoBackButton.Subscribe(OnClick_GoBackButton).AddTo(disposables);
            FowardButton.Subscribe(OnClick_FowardButton).AddTo(disposables);
            HelpButton.Subscribe(OnClick_HelpButton).AddTo(disposables);
            NotifyIconDoubleClick_Command.Subscribe(OnClick_NotifyIconDoubleClick_Command).AddTo(disposables);
            this.ComboList = new ReactiveCollection<string>();
            this.DetaileBox = new ReactiveProperty<bool>().AddTo(disposables);
            dictResult = new DictionaryResult
            {
                history = new Dictionary<string, Dictionary<DicEnum, string>>(),
                comboStack = new ReactiveCollection<string>(),
                word = string.Empty
            };
            // comboStack is bound to the combo box but can change while search tasks are running.
            // Enabling collection synchronization with the lock that UpdateDR takes lets WPF take
            // changes made off the UI thread.
            BindingOperations.EnableCollectionSynchronization(dictResult.comboStack, dictModel.locker);
            // The initial HTML goes through a temp file because the browser is always given a file
            // path.
            BrowserAddress.Value = Tempf.MakeTempFile(Html.ShowInitialHtml());
            DictRadioEijiro.Value = true;
            DetaileBox.Value = false;
        }

        /// <summary>
        /// 検索部分ここから
        /// バンドラ等からも呼び出す
        /// </summary>
        /// <returns>DictionaryResult</returns>
        internal async Task<DictionaryResult?> Search()
        {
            // Counts the tasks whose SearchEach returned. After the wait it is compared with
            // tasks.Count to tell a full search from a timed-out or failed one. It is incremented
            // with Interlocked because tasks finish on different threads.
            int resultTask;
            try
            {
                // Returning here still runs the outer finally, so CanPush is set to true even
                // though it was never cleared.
                if (ComboText.Value == null)
                {
                    return null;
                }
                // Markers are hidden and radios disabled up front. Each SearchEach re-enables its
                // own radio and shows its marker as its dictionary finishes.
                HiddenRadioImageAll(); // ラジオボタンの画像を非表示にする。
                DisableRadioAll(); // ラジオボタンそのものを無効にする。
                // Each search gets a new lock object. Synchronization is registered again so WPF
                // and dictModel lock on the object now held in dictModel.locker.
                dictModel.locker = new object();
                BindingOperations.EnableCollectionSynchronization(dictResult.comboStack, dictModel.locker);
                // The source is kept in a field so OnGotFocus can cancel it. The local copy lets
                // this search cancel and dispose its own source even if another search has
                // replaced the field.
                var source = tokenSource = new();
                this.token = source.Token;
                // The return value is not used here; SearchEach reads the selection again on its
                // own thread.
                ReturnRadioDictEnum();

                List<DictionarySetting> settings = SettingModel.GetDictionarySettings();
                // Only the text before the first carriage return is searched. For example,
                // "apple\r\nbanana" becomes "apple".
                string word = ComboText.Value;
                if (word.Contains('\r'))
                {
                    word = word.Substring(0, word.IndexOf("\r"));
                }
                CanPush.Value = false;
                // The searching page stays up until a task's SetWebBrowser replaces it with a
                // result.
                BrowserAddress.Value = Tempf.MakeTempFile(Html.ShowSeachingHtml());
                // When neither the main Eijiro nor EJdict is in use, the search stops with an
                // error page. word is set to null and htmlPath to that page, so SetWebBrowser's
                // null-word branch would show that page again.
                if (!Si.useMainEijiro && !Si.useEJdict)
                {
                    string tempPath = Html.ShowAllDictionaryNotExist();
                    dictResult.word = null;
                    dictResult.htmlPath = Tempf.MakeTempFile(tempPath);
                    BrowserAddress.Value = dictResult.htmlPath;
                    return dictResult;
                }
                // EJdict is switched on but has no file name, so that dictionary's missing-file
                // page is shown instead of searching.
                if (Si.useEJdict && string.IsNullOrEmpty(Si.filenameEJdict))
                {
                    var tempPath = Html.ShowDictionaryNotExistHtml(DicEnum.Ejdict);
                    dictResult.word = null;
                    dictResult.htmlPath = Tempf.MakeTempFile(tempPath);
                    BrowserAddress.Value = dictResult.htmlPath;
                    return dictResult;
                }

                // 設定ファイルに従って図静システムを検索してHTMLを作る。
                var tasks = new List<Task<bool>>();
                // Reset before the tasks start so the count covers only this search.
                resultTask = 0;
                foreach (var setting in settings)
                {
                    // 辞書使う、パスが入ってる時だけ動作する。
                    if (setting.useDictionary && !string.IsNullOrEmpty(setting.dictFilePath))
                    {
                        // Only settings that are in use and have a file path get a task. Passing
                        // the token to Task.Run means a task whose token is already cancelled does
                        // not start. A task whose SearchEach throws never increments resultTask.
                        Task<bool> dr = Task.Run(() =>
                        {
                            bool result = SearchEach(word, setting, token);
                            Interlocked.Increment(ref resultTask); // 実行されたタスクの数をアトミックにカウントアップ
                            return result;
                        }, token);
                        tasks.Add(dr);
                    }
                }
                // WhenAll is raced against a 10-second delay. With no qualifying settings, WhenAll
                // completes at once, and 0 equals tasks.Count, so the search goes on to
                // SetAvailableDictRadio.
                var task = Task.WhenAll(tasks);
                var delayTask = Task.Delay(TimeSpan.FromSeconds(10)); // 10秒のタイムアウトを設定
                try
                {
                    // タイムアウト10秒
                    await Task.WhenAny(task, delayTask); // どちらかが完了するまで待機
                    // A shortfall means a timeout or a failed task. For example, with 3 tasks and
                    // 2 finished within 10 seconds, 2 ≠ 3. The source is cancelled so any task
                    // still running throws at its cancellation check. The interruption page is
                    // shown, the radios are re-enabled from the use flags alone, and null is
                    // returned.
                    if (resultTask != tasks.Count)
                    {
                        source.Cancel();
                        BrowserAddress.Value = Tempf.MakeTempFile(Html.ShowInterrruptionHtml());
                        SetDictRadio();
                        HiddenRadioImageAll();
                        return null;
                    }
                }
                catch (OperationCanceledException) // キャンセル発音
                {
                    BrowserAddress.Value = Tempf.MakeTempFile(Html.ShowInterrruptionHtml());
                    SetDictRadio();
                    HiddenRadioImageAll();
                    return null;
                }
                finally
                {
                    // This search's token source is disposed whether the tasks finished, timed out
                    // or threw.
                    source.Dispose();
                }
                // Runs only when every task finished. If the current radio has no hits for the
                // word, it moves the selection to a dictionary that has some.
                SetAvailableDictRadio(word);

                // Returns the shared dictResult instance itself, not a copy.
                return dictResult;
            }
            finally
            {
                // Runs on every exit path, including the early returns and the interruption paths.
                CanPush.Value = true;
            }
        }
        /// <summary>
        /// Body of one search task, run on a thread-pool thread. It writes its page into the shared
        /// dictResult and updates the window properties from that thread. It returns true when
        /// done; a cancellation seen after the dictionary query throws instead.
        /// </summary>
        private bool SearchEach(string word, DictionarySetting setting, CancellationToken token)
        {
            // The selection is read when the task starts and is only used by the else-if branch
            // below.
            DicEnum selectedDic = ReturnRadioDictEnum();

            // 辞書使う、パスが入ってる時だけ動作する。
            if (setting.useDictionary && !string.IsNullOrEmpty(setting.dictFilePath))
            {
                // Returns the tags found for the word in this dictionary. The result may be null,
                // which the hit check below allows for.
                Dictionary<string, string> tagsList = dictModel.Search(word, setting.dicEnum, true);

                // Cancellation is checked only after the dictionary query returns, so a cancel
                // cannot cut a query short. The throw keeps this task out of resultTask.
                if (token.IsCancellationRequested)
                {
                    logger.Debug("Got cancel. word:{0} dic:{1}", word, setting.dicEnum);
                    token.ThrowIfCancellationRequested();
                    return false;
                }

                // HTML is built even when nothing was found; that page is still saved and
                // recorded.
                string html = Html.MakeResultTags(word, tagsList);

                // タグリストあったら辞書画像映す。
                if (tagsList != null && tagsList.Count != 0)
                {
                    // The marker appears only when the tag list has at least one entry.
                    SetRadioImageVisible(setting.dicEnum);
                }

                string filePath = Tempf.MakeTempFile(html);
                // Records filePath for this word and dictionary in dictResult. History,
                // back/forward and the radio handlers all read it from there.
                dictModel.UpdateDR(word, setting.dicEnum, dictResult, filePath);

                // 非同期処理の最初の辞書のWebBrowserの表示先を出力する
                SetWebBrowser(setting.dicEnum);
            }
            // まだ辞書登録されていなくて
            // 一番最初に検索かけたのがここだったらわかりやすくする。
            else if (selectedDic == setting.dicEnum)
            {
                // A dictionary that is not usable but is the selected one shows the
                // invalid-dictionary page, so the screen does not stay on "searching".
                BrowserAddress.Value = Tempf.MakeTempFile(Html.ShowInvalidDictionary());
            }

            // 検索が完了した辞書のラジオボタンを使えるようにする。（見つかるかどうかは関係ない）
            SetDictRadio(setting.dicEnum);
            return true;
        }
        /// <summary>
        /// Webブラウザに検索結果を表示する
        /// </summary>
        /// <param name="dict">辞書</param>
        private void SetWebBrowser(DicEnum dict)
        {
            // With DicEnum.All, the selection check below is skipped and the selected dictionary
            // is used only for reading.
            DicEnum selected = ReturnRadioDictEnum();
            // コンボに溜まっているストックを表示する。
            if (dictResult.comboStack != null && dictResult.comboStack.Count != 0)
            {
                // Publishes the stacked words to the combo box, raising PropertyChanged through
                // the setter.
                ComboList = dictResult.comboStack;
            }

            // 選択されているのが見ている辞書じゃなかったら何もしない。
            if ((dict != DicEnum.All && dict != selected))
            {
                return;
            }
            // 検索結果クリアの場合。
            if (dictResult.word == null)
            {
                // A cleared result shows the stored htmlPath, such as the not-exist pages set in
                // Search, if that file still exists.
                if (File.Exists(dictResult.htmlPath))
                {
                    BrowserAddress.Value = dictResult.htmlPath;
                }
                else
                {
                    BrowserAddress.Value = Tempf.MakeTempFile(Html.ShowBlank());
                }
                // ブラウザ表示して終わり。
                return;
            }

            // Missing word or missing dictionary entry: the last htmlPath stored on dictResult is
            // reused, or a blank page if its file is gone.
            if (!dictResult.history.ContainsKey(dictResult.word) || !dictResult.history[dictResult.word].ContainsKey(dict))
            {
                if (File.Exists(dictResult.htmlPath))
                {
                    BrowserAddress.Value = dictResult.htmlPath;
                }
                else
                {
                    BrowserAddress.Value = Tempf.MakeTempFile(Html.ShowBlank());
                }
            }
            else // 辞書もあるし履歴もある
            {
                if (File.Exists(dictResult.history[dictResult.word][dict]))
                {
                    BrowserAddress.Value = dictResult.history[dictResult.word][dict];
                }
                else
                {
                    BrowserAddress.Value = Tempf.MakeTempFile(Html.ShowBlank());
                }
            }

            // 見つからなかったとき
            if (BrowserAddress.Value == string.Empty)
            {
                // 見つからんかったわ。
                BrowserAddress.Value = Html.ShowNoHitsHtml(dictResult.word);
            }
        }

        /// <summary>
        /// あらわす
        /// </summary>
        public void ShowBlank()
        {
            // Writes a fresh blank page to a temp file and shows it.
            BrowserAddress.Value = Tempf.MakeTempFile(Html.ShowBlank());
        }

        /// <summary>
        /// Comboの選択が変更されたら検索結果を表示する。
        /// </summary>
        public void OnChange_ComboItem()
        {
            // Shows the cached page for the combo text and the selected dictionary without
            // searching again. If the text is blank, it returns before touching the markers. If
            // there is no history entry or file, the markers are left hidden. Any exception is
            // logged at Info level and swallowed.
            try
            {
                // 中身がなかったら何もしない
                if (string.IsNullOrEmpty(ComboText.Value) || string.IsNullOrWhiteSpace(ComboText.Value))
                {
                    return;
                }
                var selected = ReturnRadioDictEnum();
                // 画像全非表示
                HiddenRadioImageAll();
                // キーがなかったら黙る。
                if (!dictResult.history.ContainsKey(ComboText.Value) || !dictResult.history[ComboText.Value].ContainsKey(selected) || !File.Exists(dictResult.history[ComboText.Value][selected]))
                {
                    return;
                }
                BrowserAddress.Value = dictResult.history[ComboText.Value][selected];
                // Markers are rebuilt from history, and the selection moves to a dictionary with
                // hits if the current one has none.
                SetRadioImageAll(ComboText.Value);
                SetAvailableDictRadio(ComboText.Value);
            }
            catch (Exception e)
            {
                logger.Info("error:" + e.Message);
            }
        }

        /// <summary>
        /// 辞書を変えた時のイベント
        /// ラジオボタンに引っついているので、OnClickの前に動作する。
        /// </summary>
        public void OnChangedDictRadio()
        {
            // dictResult.word is set to the typed text, so SetWebBrowser looks that text up in
            // history. If the text was never searched, it falls back to htmlPath.
            dictResult.word = ComboText.Value;
            var dictEnum = ReturnRadioDictEnum();
            SetWebBrowser(dictEnum);
            SetRadioImageAll(ComboText.Value);
        }

        #endregion

        /// <summary>
        /// 最初実行時にいくつかの処理を実行
        /// </summary>
        public void Loaded()
        {
            // DetaileBox follows Si.detailBox.
            if (Si.detailBox)
            {
                DetaileBox.Value = true;
            }
            else
            {
                DetaileBox.Value = false;
            }
            // 辞書フォルダ無かったら作って、ファイルが0バイトだったらコピー
            model.CopyDictionaryDir();
            // Runs in a fixed order. Dictionary files are copied before first-run setup, and
            // dictionary data is checked before the radios are set from the settings.
            model.CopyEjdict();

            // 色々初期化
            model.firstTimeRun();

            // 辞書ロード
            dictModel.CheckDictData();

            // 左下のラジオボタン押せなくする
            SetDictRadio(DicEnum.All);
        }

        /// <summary>
        /// 設定ボタン押したときのイベント
        /// </summary>
        public void OnClick_SettingButton()
        {
            // Opens the settings dialog modally; the steps below run after it closes.
            try
            {
                // 設定ウインドウ
                var setting_win = new SettingWindow();
                setting_win.ShowDialog();

                // 左下のラジオボタン押せなくする
                SetDictRadio(DicEnum.All);
                // Enabled states are reapplied and markers rebuilt because the dialog may have
                // changed which dictionaries are in use.
                HiddenRadioImageAll();

                // 入力されているとき
                if (!string.IsNullOrEmpty(ComboText.Value))
                {
                    SetRadioImageAll(ComboText.Value);
                }

                // 一時ファイルのwordがなかったら
                var selected = ReturnRadioDictEnum();
                // Without a current word there is no page to refresh.
                if (string.IsNullOrEmpty(dictResult.word))
                {
                    return;
                }

                // 検索履歴があるとき
                if (dictResult.history.ContainsKey(dictResult.word))
                {
                    // タグ部分があって、パスがないやつを取ってくる。
                    if (!dictResult.history[dictResult.word].ContainsKey(selected) || !File.Exists(dictResult.history[dictResult.word][selected]))
                    {
                        var tempPath = Html.ShowFileNotExistHtml();
                        BrowserAddress.Value = Tempf.MakeTempFile(tempPath);
                        return;
                    }
                    BrowserAddress.Value = dictResult.history[dictResult.word][selected];
                    return;
                }

            }
            catch (Exception e)
            {
                // Any exception from the dialog or the refresh is logged at Info level and
                // swallowed.
                logger.Info("error:" + e.Message);
            }
        }

        /// <summary>
        /// ヘルプボタンを押したときのイベント
        /// </summary>
        public void OnClick_HelpButton()
        {
            // Hands off to the model's help action.
            model.runHelp();
        }

        /// <summary>
        /// 戻るボタン押したときのイベント
        /// </summary>
        public void OnClick_GoBackButton()
        {
            // Moves one step back in dictResult through model.gobackWeb, which takes dictResult by
            // ref and may replace it. When it returns true, the combo text and page follow the new
            // word. The markers are rebuilt either way. Any exception is logged and swallowed.
            try
            {
                // 見てるのが無かったら何もしない。
                if (string.IsNullOrEmpty(dictResult.word))
                {
                    return;
                }

                var selected = ReturnRadioDictEnum();

                // ラジオボタンの画像を非表示にする。
                HiddenRadioImageAll();

                // DictionaryResultに検索２つ以上あったら
                if (model.gobackWeb(ref dictResult))
                {
                    // The box is set to the word now current so it matches the page shown.
                    ComboText.Value = dictResult.word;

                    // キーがなかったら黙る。
                    if (!dictResult.history[dictResult.word].ContainsKey(selected) || !File.Exists(dictResult.history[dictResult.word][selected]))
                    {
                        var tempPath = Html.ShowFileNotExistHtml();
                        BrowserAddress.Value = Tempf.MakeTempFile(tempPath);
                        return;
                    }
                    // The history entry for the selected dictionary exists and its file exists, so
                    // it is shown as recorded.
                    BrowserAddress.Value = dictResult.history[dictResult.word][selected];
                }

                // ラジオボタンの画像表示する
                SetRadioImageAll(dictResult.word);
            }
            catch (Exception e)
            {
                logger.Info("error:" + e.Message);
            }
        }

        /// <summary>
        /// 次へボタン押したときのイベント
        /// </summary>
        public void OnClick_FowardButton()
        {
            // Mirror of the back handler, using model.fowardWeb to move one step forward.
            try
            {
                // 見てるのが無かったら何もしない。
                if (string.IsNullOrEmpty(dictResult.word))
                {
                    return;
                }

                var selected = ReturnRadioDictEnum();

                // ラジオボタンの画像を非表示にする。
                HiddenRadioImageAll();

                // DictionaryResultに検索２つ以上あったら
                if (model.fowardWeb(ref dictResult))
                {
                    // The box is set to the word now current so it matches the page shown.
                    ComboText.Value = dictResult.word;
                    // キーがなかったら黙る。
                    if (!dictResult.history[dictResult.word].ContainsKey(selected) || !File.Exists(dictResult.history[dictResult.word][selected]))
                    {
                        // タグ部分があって、パスがないやつを取ってくる。
                        var tempPath = Html.ShowFileNotExistHtml();
                        BrowserAddress.Value = Tempf.MakeTempFile(tempPath);

                        return;
                    }
                    // Shown only when the selected dictionary's entry and its file both exist.
                    BrowserAddress.Value = dictResult.history[dictResult.word][selected];
                }

                // ラジオボタンの画像表示する
                SetRadioImageAll(dictResult.word);
            }
            catch (Exception e)
            {
                logger.Info("error:" + e.Message);
            }
        }

        /// <summary>
        ///検索後にラジオボタンの設定をする。
        ///全部使ってて、見つかった辞書は有効。
        ///全部使ってないけど、見つかった辞書は有効。
        ///全部使ってて、見つからない辞書は無効。
        ///全部使ってないし、見つからない辞書は無効。
        ///該当の辞書が見つからなかった時には引数無しのメソッド利用する。
        /// </summary>
        private void SetDictRadio(DicEnum dicEnum)
        {
            // Ejdict使ってるときはコレ以外クリック禁止
            if (Si.useEJdict)
            {
                DictRadioEjdict.Value = true;
                DictRadioEijiro.Value = false;
                DictRadioReijiro.Value = false;
                DictRadioRyakugoro.Value = false;
                DictRadioWaeijiro.Value = false;

                IsEnableDictRadioEijiro.Value = false;
                IsEnableDictRadioReijiro.Value = false;
                IsEnableDictRadioRyakugoro.Value = false;
                IsEnableDictRadioWaeijiro.Value = false;

                return;
            }

            // 英辞郎
            if (Si.useEijiro &&
                (dicEnum == DicEnum.All || dicEnum == DicEnum.Eijiro) &&
                !string.IsNullOrEmpty(Si.filenameEijiro))
            {
                IsEnableDictRadioEijiro.Value = true;
            }
            else if (!Si.useEijiro && dicEnum == DicEnum.All)
            {
                IsEnableDictRadioEijiro.Value = false;
            }

            //例辞郎
            if (Si.useReijiro &&
                (dicEnum == DicEnum.All || (dicEnum == DicEnum.Reijiro &&
                !string.IsNullOrEmpty(Si.filenameReijiro))))
            {
                IsEnableDictRadioReijiro.Value = true;
            }
            else if (!Si.useReijiro && dicEnum == DicEnum.All)
            {
                IsEnableDictRadioReijiro.Value = false;
            }

            //略語郎
            if ((Si.useRyakugoro) &&
                (dicEnum == DicEnum.All || (dicEnum == DicEnum.Ryakugoro &&
                !string.IsNullOrEmpty(Si.filenameRyakugoro))))
            {
                IsEnableDictRadioRyakugoro.Value = true;
            }
            else if (!Si.useRyakugoro && dicEnum == DicEnum.All)
            {
                IsEnableDictRadioRyakugoro.Value = false;
            }

            //和英辞郎
            if ((Si.useWaeijiro) &&
                (dicEnum == DicEnum.All || (dicEnum == DicEnum.Waeijiro &&
                !string.IsNullOrEmpty(Si.filenameWaeijiro))))
            {
                IsEnableDictRadioWaeijiro.Value = true;
            }
            else if (!Si.useWaeijiro && dicEnum == DicEnum.All)
            {
                IsEnableDictRadioWaeijiro.Value = false;
            }
        }
        /// <summary>
        /// Used after an interrupted search. Apart from the EJdict case, each radio's enabled state
        /// follows only its use flag, with no file-name check.
        /// </summary>
        private void SetDictRadio()
        {
            // Ejdict使ってるときはコレ以外クリック禁止
            if (Si.useEJdict)
            {
                DictRadioEjdict.Value = true;
                DictRadioEijiro.Value = false;
                DictRadioReijiro.Value = false;
                DictRadioRyakugoro.Value = false;
                DictRadioWaeijiro.Value = false;

                IsEnableDictRadioEijiro.Value = false;
                IsEnableDictRadioReijiro.Value = false;
                IsEnableDictRadioRyakugoro.Value = false;
                IsEnableDictRadioWaeijiro.Value = false;

                return;
            }

            // 英辞郎
            if (Si.useEijiro)
            {
                IsEnableDictRadioEijiro.Value = true;
            }
            else // 使わないを考慮
            {
                IsEnableDictRadioEijiro.Value = false;
            }

            // 例辞郎
            if (Si.useReijiro)
            {
                IsEnableDictRadioReijiro.Value = true;
            }
            else // 使わないを考慮
            {
                IsEnableDictRadioReijiro.Value = false;
            }

            // 略語郎
            if (Si.useRyakugoro)
            {
                IsEnableDictRadioRyakugoro.Value = true;
            }
            else // 使わないを考慮
            {
                IsEnableDictRadioRyakugoro.Value = false;
            }

            // 和英辞郎
            if (Si.useWaeijiro)
            {
                IsEnableDictRadioWaeijiro.Value = true;
            }
            else // 使わないを考慮
            {
                IsEnableDictRadioWaeijiro.Value = false;
            }

        }

        /// <summary>
        /// Radioに選択されているのがどの辞書かの設定
        /// </summary>
        private DicEnum? GetDicRadioSelected()
        {
            // Returns null when none of the four radios is set, which is also the case when only
            // Ejdict is selected. It checks Reijiro before Ryakugoro, unlike ReturnRadioDictEnum.
            DicEnum? dict = null;
            if (DictRadioEijiro.Value)
            {
                dict = DicEnum.Eijiro;
            }
            else if (DictRadioWaeijiro.Value)
            {
                dict = DicEnum.Waeijiro;
            }
            else if (DictRadioReijiro.Value)
            {
                dict = DicEnum.Reijiro;
            }
            else if (DictRadioRyakugoro.Value)
            {
                dict = DicEnum.Ryakugoro;
            }
            return dict;
        }
        /// <summary>
        /// Rebuilds the markers for word. Every recorded path whose text does not contain "_nohits"
        /// counts as a hit, and any other path as no hits. If the word has no history, the markers
        /// stay hidden.
        /// </summary>
        private void SetRadioImageAll(string word)
        {
            HiddenRadioImageAll();
            if (!dictResult.history.ContainsKey(word))
            {
                return;
            }
            foreach (KeyValuePair<DicEnum, string> v in dictResult.history[word])
            {
                if (!v.Value.Contains("_nohits"))
                {
                    SetRadioImageVisible(v.Key);
                }
            }
        }

        private DicEnum ReturnRadioDictEnum()
        {
            // Returns the first selected radio in priority order, or DicEnum.None when none is
            // selected.
            if (this.DictRadioEjdict.Value)
            {
                return DicEnum.Ejdict;
            }
            if (this.DictRadioEijiro.Value)
            {
                return DicEnum.Eijiro;
            }
            if (this.DictRadioWaeijiro.Value)
            {
                return DicEnum.Waeijiro;
            }
            if (this.DictRadioRyakugoro.Value)
            {
                return DicEnum.Ryakugoro;
            }
            if (this.DictRadioReijiro.Value)
            {
                return DicEnum.Reijiro;
            }
            return DicEnum.None;
        }

        /// <summary>
        /// Enum特定して引いてきた単語あるやつから選ぶ
        /// </summary>
        /// <param name="word"></param>
        private void SetAvailableDictRadio(string word)
        {
            // Read before the history check; null when no radio is selected or only Ejdict is
            // selected, which sends the method into the fallback loop.
            var selected = GetDicRadioSelected();
            var settings = SettingModel.GetDictionarySettings();
            // Nothing to choose from before this word is recorded.
            if (dictResult.history == null || !dictResult.history.ContainsKey(word))
            {
                logger.Debug("dictResult.history is null or has no entry for the word");
                return;
            }
            // If no radio is selected, or the selected dictionary found nothing, the first enabled
            // dictionary with hits is selected, in settings order. The break stops after the first
            // one checked, even one with no radio of its own. A dictionary with no entry for this
            // word counts as one that found nothing.
            if (!selected.HasValue || !dictResult.history[word].ContainsKey(selected.Value) || dictResult.history[word][selected.Value].Contains("_nohits"))
            {
                foreach (var s in settings)
                {
                    // 設定してない、ファイルパスがないやつは除外
                    if (!s.useDictionary || string.IsNullOrEmpty(s.dictFilePath))
                    {
                        continue;
                    }
                    // 見つからなかった辞書は除外
                    if (!dictResult.history[word].ContainsKey(s.dicEnum) || dictResult.history[word][s.dicEnum].Contains("_nohits"))
                    {
                        continue;
                    }
                    if (s.dicEnum == DicEnum.Eijiro)
                    {
                        // Only the chosen radio is set to true; this method does not clear the
                        // other radios' values.
                        DictRadioEijiro.Value = true;
                    }
                    else if (s.dicEnum == DicEnum.Waeijiro)
                    {
                        DictRadioWaeijiro.Value = true;
                    }
                    else if (s.dicEnum == DicEnum.Reijiro)
                    {
                        DictRadioReijiro.Value = true;
                    }
                    else if (s.dicEnum == DicEnum.Ryakugoro)
                    {
                        DictRadioRyakugoro.Value = true;
                    }
                    break;
                }
            }
        }
        private void SetRadioImageVisible(DicEnum dicEnum)
        {
            // Enums without a marker, such as Ejdict, None or All, change nothing.
            if (dicEnum == DicEnum.Eijiro)
            {
                RadioImageVisibleEijiro.Value = Visibility.Visible;
            }
            if (dicEnum == DicEnum.Waeijiro)
            {
                RadioImageVisibleWaeijiro.Value = Visibility.Visible;
            }
            if (dicEnum == DicEnum.Reijiro)
            {
                RadioImageVisibleReijiro.Value = Visibility.Visible;
            }
            if (dicEnum == DicEnum.Ryakugoro)
            {
                RadioImageVisibleRyakugoro.Value = Visibility.Visible;
            }
        }
        internal void HiddenRadioImageAll()
        {
            // Hides all four markers. Callers then show again only those with hits.
            RadioImageVisibleEijiro.Value = Visibility.Hidden;
            RadioImageVisibleWaeijiro.Value = Visibility.Hidden;
            RadioImageVisibleReijiro.Value = Visibility.Hidden;
            RadioImageVisibleRyakugoro.Value = Visibility.Hidden;
        }
        private void DisableRadioAll()
        {
            // Only the enabled flags change; the selected values stay as they are.
            IsEnableDictRadioEijiro.Value = false;
            IsEnableDictRadioReijiro.Value = false;
            IsEnableDictRadioRyakugoro.Value = false;
            IsEnableDictRadioWaeijiro.Value = false;
        }
        private DictionarySetting GetUseStatus(DicEnum dicEnum)
        {
            // Builds a DictionarySetting from Si for the given dictionary. An enum not listed
            // below gets the default-constructed setting.
            var setting = new DictionarySetting();
            // 辞書フォルダが指定されているか
            if (dicEnum == DicEnum.Ejdict)
            {
                setting = new DictionarySetting()
                {
                    dicEnum = dicEnum,
                    useDictionary = Si.useEJdict,
                    dictFilePath = Si.filenameEJdict
                };
            }
            else if (dicEnum == DicEnum.Eijiro)
            {
                setting = new DictionarySetting()
                {
                    dicEnum = dicEnum,
                    useDictionary = Si.useEijiro,
                    dictFilePath = Si.filenameEijiro
                };
            }
            else if (dicEnum == DicEnum.Waeijiro)
            {
                setting = new DictionarySetting()
                {
                    dicEnum = dicEnum,
                    useDictionary = Si.useWaeijiro,
                    dictFilePath = Si.filenameWaeijiro
                };
            }
            else if (dicEnum == DicEnum.Reijiro)
            {
                setting = new DictionarySetting()
                {
                    dicEnum = dicEnum,
                    useDictionary = Si.useReijiro,
                    dictFilePath = Si.filenameReijiro
                };
            }
            else if (dicEnum == DicEnum.Ryakugoro)
            {
                setting = new DictionarySetting()
                {
                    dicEnum = dicEnum,
                    useDictionary = Si.useRyakugoro,
                    dictFilePath = Si.filenameRyakugoro
                };
            }
            return setting;
        }
        public void OnGotFocus()
        {
            // Set before any check, so the search button becomes usable on every focus, even
            // during a search.
            CanPush.Value = true;
            try
            {
                // 中身がなかったら何もしない
                if (string.IsNullOrEmpty(ComboText.Value) || string.IsNullOrWhiteSpace(ComboText.Value))
                {
                    return;
                }
                var selected = ReturnRadioDictEnum();
                // 画像全非表示
                HiddenRadioImageAll();
                // キーがなかったら黙る。
                if (!dictResult.history.ContainsKey(ComboText.Value) || !dictResult.history[ComboText.Value].ContainsKey(selected) || !File.Exists(dictResult.history[ComboText.Value][selected]))
                {
                    return;
                }
                BrowserAddress.Value = dictResult.history[ComboText.Value][selected];
                SetRadioImageAll(ComboText.Value);
                SetAvailableDictRadio(ComboText.Value);
                // Reached only when the typed word already has a cached page for the selected
                // dictionary. Cancelling makes the running search's tasks throw at their token
                // check.
                tokenSource?.Cancel();
            }
            catch (Exception e)
            {
                // Any exception in these steps is logged at Debug level and swallowed.
                logger.Debug("OnGotFocus:" + e.Message);
            }
        }

    }
}
