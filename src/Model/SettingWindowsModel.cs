/*
 * Toggles a shortcut to the running executable in the user's Windows Startup folder, checks for
 * updates, opens web pages and lists the enabled dictionaries. To register, it writes a temporary
 * JScript file that uses WScript.Shell to create the shortcut, runs the script hidden through
 * cscript and then deletes it. Success is judged by whether the shortcut file exists afterwards.
 * StartupRegister and CheckStartupRegisted both build the shortcut path from the assembly title,
 * so the two must keep building it the same way. After each toggle, StartupText is set to the
 * label of the next available action.
 */
using Reactive.Bindings.Extensions;
using RapidDict.Variable;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reactive.Disposables;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;

namespace RapidDict.Model
{
    public class SettingWindowsModel
    {
        /// <summary>
        /// Label for the startup toggle. It is owned by disposables, and its Value stays null until
        /// StartupRegister assigns it.
        /// </summary>
        public Reactive.Bindings.ReactiveProperty<string> StartupText { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the given name, and does nothing when no handler is attached.
        /// </summary>
        public void NotifyPropertyChanged(String PropertyName)
        {
            var e = new PropertyChangedEventArgs(PropertyName);
            PropertyChanged?.Invoke(this, e);
        }
        private readonly CompositeDisposable disposables = new CompositeDisposable();
        public SettingWindowsModel()
        {
            // AddTo registers the property in disposables so it can be disposed with the rest of
            // that collection.
            this.StartupText = new Reactive.Bindings.ReactiveProperty<string>().AddTo(this.disposables);
        }
        /// <summary>
        /// スタートアップ登録
        /// </summary>
        internal void StartupRegister()
        {
            //ファイルの場所
            var tempDirPath = System.IO.Path.GetTempPath();
            // Full path of the running process's main module, which becomes the shortcut target.
            var path = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;
            // The title names the shortcut file and is also the caption of every message box in
            // this method.
            var titleAttribute = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(System.Reflection.Assembly.GetExecutingAssembly(), typeof(AssemblyTitleAttribute));
            var exeName = titleAttribute.Title;
            var jsFile = tempDirPath + "addStartup.js";
            // For a title of App, this gives the Startup folder path followed by \App.lnk, the
            // same path that CheckStartupRegisted tests.
            var shortcutFile = System.Environment.GetFolderPath(Environment.SpecialFolder.Startup) + "\\" + exeName + ".lnk";

            // The method acts as a toggle: it creates the shortcut when none exists and deletes it
            // when one does.
            if (!CheckStartupRegisted())
            {
                //スタートアップに未登録の場合は登録処理をする
                try
                {
                    // Passing false overwrites any script left from an earlier run instead of
                    // appending to it.
                    using (StreamWriter sw = new StreamWriter(jsFile, false))
                    {
                        sw.WriteLine("ws = WScript.CreateObject(\'WScript.Shell\');");
                        // In the script text, the C# literal becomes a JScript string holding one
                        // backslash, so the script rebuilds the same path as shortcutFile.
                        sw.WriteLine("ln = ws.SpecialFolders(\'Startup\') + \'\\\\\' + \'" + exeName + ".lnk\';");
                        sw.WriteLine("sc = ws.CreateShortcut(ln);");
                        // The shortcut target is the exe's full path, with backslashes and quotes
                        // escaped for the JScript string, whatever the current directory is.
                        sw.WriteLine("sc.TargetPath = \'" + path.Replace("\\", "\\\\").Replace("\'", "\\\'") + "\';");
                        sw.WriteLine("sc.Save();");
                    }
                    if (File.Exists(jsFile))
                    {
                        // ここでスクリプトを実行しています
                        var ps = new ProcessStartInfo();
                        // The //e:jscript switch selects the JScript engine explicitly.
                        // ArgumentList passes each argument separately, so a temp path containing
                        // spaces stays a single argument.
                        ps.FileName = "cscript";
                        ps.ArgumentList.Add("//e:jscript");
                        ps.ArgumentList.Add(jsFile);
                        ps.WindowStyle = ProcessWindowStyle.Hidden;
                        using (var prcs = Process.Start(ps))
                        {
                            // Waits at most 10000 ms, which is 10 seconds, for the script to
                            // finish.
                            prcs.WaitForExit(10000);
                        }
                        File.Delete(jsFile);
                    }
                    // Success is decided by the shortcut's presence on disk, not by the script's
                    // exit code.
                    if (File.Exists(shortcutFile))
                    {
                        _ = MessageBox.Show("スタートアップに登録しました。\n\n" + shortcutFile, exeName, MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                        _ = MessageBox.Show("スタートアップへの登録に失敗しました。\n\n" + shortcutFile, exeName, MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
                catch (Exception e)
                {
                    // Any exception from writing or running the script, including a failure to
                    // start cscript, ends up in this warning.
                    _ = MessageBox.Show("スタートアップへの登録に失敗しました。\n\n" + e.Message, exeName, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            else
            {
                //スタートアップに登録済みの場合は解除処理を行う
                if (File.Exists(shortcutFile))
                {
                    try
                    {
                        // Removal only needs to delete the .lnk file, because nothing else was
                        // created during registration.
                        File.Delete(shortcutFile);
                        _ = MessageBox.Show("スタートアップから削除しました。", exeName, MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    catch (IOException e)
                    {
                        _ = MessageBox.Show("スタートアップからの削除に失敗しました。\n\n" + e.Message, exeName, MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
            }
            // The state is checked on disk again after either branch, so the label matches the
            // real outcome even when the operation failed.
            if (this.CheckStartupRegisted())
            {
                // The shortcut exists, so the label offers removal as the next action.
                this.StartupText.Value = "スタートアップから削除";
            }
            else
            {
                this.StartupText.Value = "スタートアップに登録";
            }


        }
        /// <summary>
        /// スタートアップに登録されているか
        /// </summary>
        public bool CheckStartupRegisted()
        {
            var titleAttribute = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(System.Reflection.Assembly.GetExecutingAssembly(), typeof(AssemblyTitleAttribute));
            var exeName = titleAttribute.Title;
            var shortcutFile = System.Environment.GetFolderPath(Environment.SpecialFolder.Startup) + "\\" + exeName + ".lnk";
            // Only the file's existence is checked; its target is not inspected.
            if (File.Exists(shortcutFile))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        internal void OpenRapidDictPurcahseWeb()
        {
            // UseShellExecute lets the shell open the URL with its default handler instead of
            // trying to run it as a program.
            Process.Start(new ProcessStartInfo { FileName = RapidDict.Variable.Params.PurchaseURL, UseShellExecute = true });
        }
        /// <summary>
        /// 最新版を確認する
        /// </summary>
        internal async void UpdateCheck()
        {
            // The same updater object that performs the check also starts the download below.
            var updater = new SoftwareUpdater();
            var require = await updater.VersionChecker();

            // Each of the four handled Require values maps to one dialog; any other value shows
            // nothing.
            if (require == Variable.Require.Error)
            {
                _ = MessageBox.Show("更新チェックに失敗しました。", "エラー", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else if (require == Variable.Require.NoNeed)
            {
                _ = MessageBox.Show("お使いのRapidDictは最新です。", "情報", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else if (require == Variable.Require.Required)
            {
                if (MessageBox.Show("RapidDictの更新が存在します。\r\nダウンロードしますか?", "情報", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    updater.ExecDownload();
                }
            }
            else if (require == Variable.Require.MajorVersionUp)
            {
                if (MessageBox.Show("RapidDictのメジャーバージョンが存在します。\r\nwebサイトへ移動しますか?", "情報", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    // A major version leads to the website rather than to the in-app download used
                    // for ordinary updates.
                    this.OpenWeb();
                }
            }
        }
        /// <summary>
        /// ウェブサイトを開く
        /// </summary>
        internal void OpenWeb()
        {
            Process.Start(new ProcessStartInfo { FileName = RapidDict.Variable.Params.HomeURL, UseShellExecute = true });
        }

        /// <summary>
        /// Plain data holder for one dictionary entry. GetDictionarySettings never sets
        /// useEjdictRadio, so it keeps its default of false there.
        /// </summary>
        public class DictionarySetting
        {
            public RapidDict.Variable.DicEnum dicEnum;
            public bool useDictionary;
            public string dictFilePath;
            public bool useEjdictRadio;
        }

        /// <summary>
        /// Builds the list from the static flags in Si. Entries are added only when their flag is
        /// true, so useDictionary is true in every returned item.
        /// </summary>
        public List<DictionarySetting> GetDictionarySettings()
        {
            List<DictionarySetting> dics = new List<DictionarySetting>();
            // When this flag is set, the list holds only this one entry and every other flag is
            // ignored.
            if (RapidDict.Variable.Si.useEJdict)
            {
                dics.Add(new DictionarySetting { dicEnum = RapidDict.Variable.DicEnum.Ejdict, useDictionary = RapidDict.Variable.Si.useEJdict, dictFilePath = RapidDict.Variable.Si.filenameEJdict });
            }
            else
            {
                // If both this flag and useEJdict are false, the method returns an empty list.
                if (RapidDict.Variable.Si.useMainEijiro)
                {
                    // The remaining entries are checked independently, so the result can hold zero
                    // to four items, always in this fixed order.
                    if (RapidDict.Variable.Si.useEijiro)
                    {
                        dics.Add(new DictionarySetting { dicEnum = RapidDict.Variable.DicEnum.Eijiro, useDictionary = RapidDict.Variable.Si.useEijiro, dictFilePath = RapidDict.Variable.Si.filenameEijiro });
                    }
                    if (RapidDict.Variable.Si.useWaeijiro)
                    {
                        dics.Add(new DictionarySetting { dicEnum = RapidDict.Variable.DicEnum.Waeijiro, useDictionary = RapidDict.Variable.Si.useWaeijiro, dictFilePath = RapidDict.Variable.Si.filenameWaeijiro });
                    }
                    if (RapidDict.Variable.Si.useReijiro)
                    {
                        dics.Add(new DictionarySetting { dicEnum = RapidDict.Variable.DicEnum.Reijiro, useDictionary = RapidDict.Variable.Si.useReijiro, dictFilePath = RapidDict.Variable.Si.filenameReijiro });
                    }
                    if (RapidDict.Variable.Si.useRyakugoro)
                    {
                        dics.Add(new DictionarySetting { dicEnum = RapidDict.Variable.DicEnum.Ryakugoro, useDictionary = RapidDict.Variable.Si.useRyakugoro, dictFilePath = RapidDict.Variable.Si.filenameRyakugoro });
                    }
                }
            }
            return dics;
        }
    }
}
