/*
 * Checks for and installs application updates, using an update description file fetched from
 * Params.DLURL plus Params.DLUPDATE into the temp directory. VersionChecker compares the version
 * on the line after a [LATEST VERSION] marker with the application's file version and reports
 * whether a minor or major update is needed. ExecDownload fetches the description again and takes
 * the line after [LATEST FILE] as the installer's download address. It shows the download's
 * progress in an Infomation window, then launches the saved file. Both methods catch exceptions,
 * log them, and report failure through a return code or a message box.
 */
using MaterialDesignThemes.Wpf;
using NLog;
using Reactive.Bindings;
using System;
using System.Diagnostics;
using System.IO;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using RapidDict.Variable;

namespace RapidDict.Model
{
    internal class SoftwareUpdater
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Set by VersionChecker and never reset, so once true they stay true for later calls on
        /// the same instance.
        /// </summary>
        private bool updateRequired = false;
        private bool majorUpdateRequired = false;
        private string setupFile;

        public MainWindow mainWindow { get; set; }

        /// <summary>
        /// Static, so it is built from Params once, when the type initialises, before
        /// VersionChecker's null check on those constants runs.
        /// </summary>
        private static string dlurl = Params.DLURL + Params.DLUPDATE;
        private readonly string tmppath = Path.GetTempPath();

        public string ProgressPercentage { get; set; }
        public string ProgressByte { get; set; }

        public int ProgressMax { get; set; }
        public int ProgressValue { get; set; }
        public bool CompleteFlag { get; set; }
        public SoftwareUpdater()
        {
            CompleteFlag = false;
        }
        /* メッセージ定数 */
        public ReactivePropertySlim<string> m_LostNetwork { get; } = new ReactivePropertySlim<string>();
        public ReactivePropertySlim<string> m_Downloading { get; } = new ReactivePropertySlim<string>();
        public ReactivePropertySlim<string> m_FailedRunInstaller { get; } = new ReactivePropertySlim<string>();
        public ReactivePropertySlim<string> m_FailedDownload { get; } = new ReactivePropertySlim<string>();

        internal async Task<Require> VersionChecker()
        {
            // アップデートの要否を調べる
            try
            {
                // Without a network only a warning box is shown; the check continues, and the
                // download below then decides the outcome.
                if (!NetworkInterface.GetIsNetworkAvailable())
                {
                    // エラー処理: ネットワークが使用不可能
                    logger.Info("VersionChecker() No network.");
                    System.Windows.MessageBox.Show("ネットワーク接続が確認できません。", "エラー", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                string currentPath = Assembly.GetEntryAssembly().Location;
                // The .exe beside the entry assembly must exist, otherwise Error is returned
                // before any download.
                string exeFilePath = System.IO.Path.ChangeExtension(currentPath, "exe");

                if (!File.Exists(exeFilePath))
                {
                    logger.Error("VersionChecker() File is not exist. exepath:"+ exeFilePath);
                    return Require.Error;
                }
                // The four parts of the App assembly's file version are compared with the
                // downloaded version.
                FileVersionInfo appVersion = FileVersionInfo.GetVersionInfo(typeof(App).Assembly.Location);
                int major = appVersion.FileMajorPart;
                int minor = appVersion.FileMinorPart;
                int build = appVersion.FileBuildPart;
                int revision = appVersion.FilePrivatePart;
                if (Params.DLUPDATE == null || Params.DLURL == null)
                {
                    logger.Error("VersionChecker() dlapp == null || dlurl == null.");
                    return Require.Error;
                }
                // The description file is overwritten in temp on each check, and ExecDownload
                // downloads to the same path.
                string updatefile = Path.Combine(tmppath, Params.DLUPDATE);
                using (HttpClientDownloadWithProgress httpClient = new HttpClientDownloadWithProgress(dlurl, updatefile))
                {
                    logger.Error("VersionChecker() downloadClient == null.");
                    httpClient.ProgressChanged += (totalFileSize, totalBytesDownloaded, progressPercentage) =>
                    {
                    };
                    await httpClient.StartDownload();
                }
                string line = "";
                using (StreamReader sr = new StreamReader(updatefile))
                {
                    while ((line = sr.ReadLine()) != null)
                    {
                        // Only the line right after a marker is read as the version. It must hold
                        // at least four dot-separated integers, or the parse throws and the result
                        // is Error.
                        if (line == "[LATEST VERSION]")
                        {
                            string latestVersion = sr.ReadLine();
                            string[] latestVer = latestVersion.Split('.');
                            if (major == int.Parse(latestVer[0]))
                            {
                                if (minor == int.Parse(latestVer[1]))
                                {
                                    if (build == int.Parse(latestVer[2]))
                                    {
                                        if (revision == int.Parse(latestVer[3]))
                                        {
                                            break;
                                        }
                                        if (revision >= int.Parse(latestVer[3]))
                                        {
                                            continue;
                                        }
                                        // 更新不要ではないのでバージョンアップする　
                                        updateRequired = true;
                                        break;
                                    }
                                    // A newer build flags an update but, unlike the revision case,
                                    // does not stop the scan.
                                    if (build < int.Parse(latestVer[2]))
                                    {
                                        // 更新不要ではないのでバージョンアップする　
                                        updateRequired = true;
                                    }
                                }
                                else if (minor < int.Parse(latestVer[1]))
                                {
                                    // 更新不要ではないのでバージョンアップする　
                                    updateRequired = true;
                                }
                            }
                            else if (major < int.Parse(latestVer[0]))
                            {
                                // 更新不要ではないのでバージョンアップする　
                                majorUpdateRequired = true;
                            }

                        }
                    }
                }

                // A minor update takes priority over a major one when markers in the file set both
                // flags.
                if (updateRequired)
                {
                    logger.Info("VersionChecker() Required.");
                    return Require.Required;
                }else if (majorUpdateRequired)
                {
                    logger.Info("VersionChecker() MajorVersionUp.");
                    return Require.MajorVersionUp;
                }
                else {
                    logger.Info("VersionChecker() NoNeed.");
                    return Require.NoNeed;
                }
            }
            catch (Exception e)
            {
                logger.Error("VersionChecker() error. ex:" + e.Message);
                return Require.Error;
            }
        }
        /// <summary>
        /// async void, so callers cannot await completion; failures are caught inside, logged, and
        /// shown in a message box.
        /// </summary>
        public async void ExecDownload()
        {
            // ダウンロード
            const string DLMARKER = "[LATEST FILE]";
            try
            {
                string updatefile = Path.Combine(tmppath, Params.DLUPDATE);
                using (HttpClientDownloadWithProgress httpClient = new HttpClientDownloadWithProgress(dlurl, updatefile))
                {
                    logger.Info("StartDownload(). DLUPDATE");
                    httpClient.ProgressChanged += (totalFileSize, totalBytesDownloaded, progressPercentage) =>
                    {
                    };
                    await httpClient.StartDownload();
                }

                // ファイルをチェックしてタイトルを取得する。
                string line = "";
                string title = "";
                using (StreamReader sr = new StreamReader(updatefile))
                {
                    while ((line = sr.ReadLine()) != null)
                    {
                        if (line == DLMARKER)
                        {
                            // The line after the marker is both the download address and, through
                            // its file-name part, the local installer name; if the marker is
                            // missing, title stays empty.
                            title = sr.ReadLine();
                            break;
                        }
                    }
                }
                // Example: a title ending in /setup.exe is saved in the temp directory as
                // setup.exe.
                setupFile = Path.Combine(tmppath, Path.GetFileName(title));


                // 進捗ダイアログ表示処理
                var infoWindow = new Infomation();
                infoWindow.Title = Path.GetFileName(setupFile) + "をダウンロードしています";
                infoWindow.Show();

                using (HttpClientDownloadWithProgress setupClient = new HttpClientDownloadWithProgress(title, setupFile))
                {
                    logger.Info("StartDownload() start download.");
                    // Progress is shown in megabytes of 1,000,000 bytes: a 25,400,000-byte file
                    // gives a bar maximum of 25. The bar and the text are refreshed on each
                    // progress event.
                    setupClient.ProgressChanged += (totalFileSize, totalBytesDownloaded, progressPercentage) =>
                    {
                        infoWindow.m_Progressbar.Maximum = (int)(totalFileSize / 1000000);
                        infoWindow.m_Progressbar.Value = (int)(totalBytesDownloaded / 1000000);
                        infoWindow.m_TextBlock.Content = $"{totalBytesDownloaded / 1000000:0.0}" + "MB/" + $"{totalFileSize / 1000000:0.0}" + "MB";
                        Systems.DoEvents();

                    };
                    try
                    {
                        await setupClient.StartDownload();
                    }
                    finally
                    {
                        // The progress window closes even when the download throws; the exception
                        // then reaches the outer catch, and the installer is not started.
                        infoWindow.Close();
                    }
                }

                try
                {
                    logger.Info("downloadClient_DownloadFileCompleted() Exec installer. :" + setupFile);
                    // Runs the downloaded file by its path; a failure here shows its own message
                    // and does not reach the outer catch.
                    Process.Start(setupFile);
                }
                catch (Exception ex)
                {
                    logger.Error("downloadClient_DownloadFileCompleted() failed to exec installer. ex: " + ex.Message);
                    // エラー処理: インストーラの起動に失敗
                    System.Windows.MessageBox.Show("インストーラの起動に失敗しました。", "エラー", MessageBoxButton.OK, MessageBoxImage.Warning);

                }
                finally
                {
                    // ダイアログを閉じる
                    infoWindow.m_Progressbar.Value = 100;
                    // Executes the MaterialDesign close-dialog routed command with no parameter or
                    // target, after the installer start has been tried, whether or not it
                    // succeeded.
                    DialogHost.CloseDialogCommand.Execute(null, null);
                }
            }
            catch (Exception e)
            {
                logger.Error("ExecDownload() error. ex:" + e.Message);
                System.Windows.MessageBox.Show("ダウンロード開始に失敗しました。中止します。", "エラー", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

    }
}
