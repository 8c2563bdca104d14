using System.Windows;
using RapidDict.Model;
using RapidDict.Variable;

namespace RapidDict
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // 設定を読んでから、ウインドウが開く前にローカルのライセンスを確認する
            Si.Load();
            new LicenseOperator().LocalLicenseChecker();
            base.OnStartup(e);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            new ManageTempFile().DeleteTempfiles();
            Si.Save();
            base.OnExit(e);
        }
    }
}
