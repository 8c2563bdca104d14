/*
 * Backs the main window's non-visual actions. These are first-run notices, copying the current
 * selection through a simulated Ctrl+C, opening the help PDF, stepping back and forward through
 * the word history in a DictionaryResult, and handing dictionary file copying to DictionaryModels.
 * The clipboard copy resets the two public flags. historyIndex is recomputed from the current word
 * on every history step, so no position carries over between calls.
 */
using RapidDict.Variable;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;


namespace RapidDict.Model
{
    internal class MainWindowModel
    {
        // windowKeyDown
        //  Ctrl key is Down or Up.
        public bool _windowsKey { get; set; }
        public bool _formVisible { get; set; }
        // for history
        static private int maxHistory = 10;
        int historyIndex = 0;
        private static NLog.Logger logger =NLog.LogManager.GetCurrentClassLogger();
        DictionaryModels dictModel = new DictionaryModels();

        public MainWindowModel()
        {
        }
        /// <summary>
        /// Each notice appears once, because its flag is cleared right after the message. The
        /// second notice also opens the license dialog modally, so this call blocks until that
        /// dialog closes.
        /// </summary>
        internal void firstTimeRun()
        {
            if (Si.first_time == true)
            {
                MessageBox.Show("RapidDictをインストール頂きありがとうございます。\r\n" +
                    "RapidDictは選択されている言葉を辞書引きして表示するソフトです。 \r\n\r\n" +
                    "キーボードの「Ctrl x 2回」キーにて辞書を呼び出すことができます。 \r\n" +
                    "使用するキーは設定にて変更することが可能です。\r\n\r\n" +
                    "また、デフォルトの辞書は6万5千項目を収録していますが、英辞郎辞書は227万項目以上を収録しており" +
                    "非常に有用な辞書データです。\r\n是非ご購入をご検討下さい。", "ありがとうございます",
                    MessageBoxButton.OK, MessageBoxImage.Information);
                Si.first_time = false;
            }
            //  this is eijiro only.
            if (Si.filenameEijiro != "" && Si.firsttimeEijiro == true)
            {
                MessageBox.Show("英辞郎辞書のご購入ありがとうございました。\r\n" +
                    "ライセンス認証をお願いいたします。 ライセンス認証にはネットワーク接続が必要です。\r\n" +
                    "この作業は後でタスクトレイの「ライセンス認証」からもおこなうことができます。 \r\n" +
                    "認証画面を表示します。", "お買い上げありがとうございます。", MessageBoxButton.OK, MessageBoxImage.Information);
                Si.firsttimeEijiro = false;
                new LicenseChecker().ShowDialog();
            }
        }
        /// <summary>
        /// キャプチャーされたキーバインド実行時の操作
        /// クリップボードのやり取りとか。
        /// </summary>
        internal string CopyToClipBoard()
        {
            // Returns only text that the simulated copy changed. Example: with "cat" on the
            // clipboard, selecting "dog" returns "dog", but selecting "cat", or nothing at all,
            // returns an empty string.
            try
            {
                String strBef = String.Empty;
                if (System.Windows.Clipboard.ContainsText() == true)
                {
                    strBef = System.Windows.Clipboard.GetText();
                }
                String strAft = String.Empty;
                String strRet = String.Empty;
                // Waits Si.sendKeyInterval before sending Ctrl+C. The Flush calls and DoEvents
                // process pending messages so the copy reaches the clipboard before it is read
                // again.
                Thread.Sleep(Si.sendKeyInterval);
                System.Windows.Forms.SendKeys.Flush();
                System.Windows.Forms.SendKeys.SendWait("^c");
                System.Windows.Forms.SendKeys.Flush();
                Systems.DoEvents();
                if (System.Windows.Clipboard.ContainsText() == true)
                {
                    strAft = System.Windows.Clipboard.GetText();
                    if (strBef != strAft)
                    {
                        strRet = strAft;
                    }
                }
                _windowsKey = false;
                _formVisible = false;
                return strRet;
            }
            catch (Exception ex)
            {
                _windowsKey = false;
                _formVisible = false;
                logger.Error("Get exception on InterceptKeyboard_KeyUpEvent.  message:" + ex.Message);
                return string.Empty;
            }
            finally
            {
                // Runs on every path, so both flags end up false even after the returns above.
                _windowsKey = false;
                _formVisible = false;
            }
        }
        internal void runHelp()
        {
            try
            {
                // The relative path is resolved against the current working directory, and
                // UseShellExecute lets the shell open the PDF with its associated viewer.
                string path = "help-Rapiddict.pdf";
                if (File.Exists(path))
                {
                    var proc = new ProcessStartInfo(path)
                    {
                        UseShellExecute = true
                    };
                    Process.Start(proc);
                }
                else
                {
                    MessageBox.Show("ヘルプが見つかりませんでした。", "エラー",MessageBoxButton.OK, MessageBoxImage.Error);
                }

            }
            catch (Exception e)
            {
                MessageBox.Show("ヘルプファイルの起動に失敗しました。\r\nPDFファイルを開ける環境かご確認ください。\r\n\r\n" + e.Message,
                                 "失敗", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        // for web viewer
        internal bool gobackWeb(ref DictionaryResult dr)
        {
            // Both lists must exist and the current word must be in comboStack; otherwise nothing
            // changes and false is returned.
            if(dr.comboStack == null || dr.history == null)
            {
                return false;
            }
            historyIndex = dr.comboStack.IndexOf(dr.word);
            if (historyIndex != -1)
            {
                historyIndex++;
            }
            else
            {
                return false;
            }
            // Example: with five entries and the word at index 4, the index becomes 5 and is
            // clamped back to 4, so the word stays the same but true is still returned.
            if (historyIndex > maxHistory - 1)
            {
                historyIndex = maxHistory;
            }
            if (historyIndex > dr.comboStack.Count - 1)
            {
                historyIndex = dr.comboStack.Count - 1;
            }
            dr.word = dr.comboStack[historyIndex];
            return true;
        }
        internal bool fowardWeb(ref DictionaryResult dr)
        {
            if (dr.comboStack == null || dr.history == null)
            {
                return false;
            }
            historyIndex = dr.comboStack.IndexOf(dr.word);
            if (historyIndex != -1)
            {
                historyIndex--;
            }
            else
            {
                return false;
            }
            // Stepping before the first entry clamps to index 0, so at the start the word is
            // unchanged but the result is still true.
            if (historyIndex < 0)
            {
                historyIndex = 0;
            }
            dr.word = dr.comboStack[historyIndex];
            return true;
        }
        /// <summary>
        /// Both copy methods only hand the work to the DictionaryModels instance created with this
        /// model.
        /// </summary>
        public void CopyEjdict()
        {
            dictModel.CopyToAppEjdict();
        }
        public void CopyDictionaryDir()
        {
            dictModel.CheckAndCopyDictionary();
        }
    }
}
