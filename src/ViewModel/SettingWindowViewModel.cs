/*
 * Backs a WPF settings window by exposing font, dictionary, hotkey and interval values as
 * ReactiveProperty objects that are filled from Si fields and written back to them. Loaded must
 * run first: it calls SetSettigs, then InitDicCheckBox, shows the startup and version text, checks
 * dictionary data and awaits a license result that can disable dictionary choices. The constructor
 * wires button commands to private handlers; the license, reset and save handlers all go through
 * SaveSettings. SaveSettings validates the two intervals, copies values into Si and re-reads them
 * through SetSettigs. A keyboard callback fills the hotkey fields, but only for whichever focus
 * flags the GotFocused and LostFocused methods have set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using NLog;
using RapidDict.Model;
using RapidDict.Property;
using RapidDict.Variable;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace RapidDict.ViewModel
{
    /// <summary>
    /// Most bindable state lives in ReactiveProperty instances, which raise their own change
    /// notifications, so the class's own PropertyChanged event is raised only when
    /// NotifyPropertyChanged is called.
    /// </summary>
    public class SettingWindowViewModel: INotifyPropertyChanged
    {      
        //ロガー取得
        static readonly Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// These three flags decide which hotkey field InterceptKeyboardSettings_KeyDownEvent
        /// updates. They change only through the *_GotFocused and *_LostFocused methods near the
        /// end of the class, not through the bound *_IsFocused properties.
        /// </summary>
        private bool modiferIsFocused = false;
        private bool doubleModiferIsFocused = false;
        private bool opeIsFocused = false;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Wraps the name in PropertyChangedEventArgs and raises PropertyChanged; with no
        /// subscribers the null-conditional call does nothing.
        /// </summary>
        public void NotifyPropertyChanged(string PropertyName)
        {
            PropertyChangedEventArgs e = new PropertyChangedEventArgs(PropertyName);
            PropertyChanged?.Invoke(this, e);
        }
      
        //Setting.cs参照
        public ReactiveCollection<string> ComboFontSize { get; set; }
        
        public ReactiveProperty<string> FontSizeIndex { get; set; } 
        public ReactiveProperty<string> FontName { get; set; } 
        public ReactiveProperty<string> FontName_ja { get; set; } 
        public ReactiveProperty<string> FontSize { get; set; }
        public ReactiveProperty<string> VersionStr { get; set; } 
        
        /// <summary>
        /// Holds every installed font family, sorted by Source, for the general font choice.
        /// </summary>
        public IEnumerable<FontFamily> FontList { get; set; }
        /// <summary>
        /// Holds only the families that have a name in the current culture's language, as built by
        /// GetLocalFontList and sorted by Source.
        /// </summary>
        public IEnumerable<FontFamily> FontList_ja { get; set; }

        //辞書切替え用
        public ReactiveProperty<bool> RadioEJDictIsEnable { get; set; }
        public ReactiveProperty<bool> RadioEijiroIsEnable { get; set; }
        public ReactiveProperty<bool> RadioEJDictIsChecked { get; set; }
        public ReactiveProperty<bool> RadioEijiroIsChecked { get; set; }
        public ReactiveProperty<bool> CheckEijiroIsEnable { get; set; }
        public ReactiveProperty<bool> CheckEijiroIsChecked { get; set; }
        public ReactiveProperty<bool> CheckWaeijiroIsEnable { get; set; }
        public ReactiveProperty<bool> CheckWaeijiroIsChecked { get; set; }
        public ReactiveProperty<bool> CheckRyakugoroIsEnable { get; set; }
        public ReactiveProperty<bool> CheckRyakugoroIsChecked { get; set; }
        public ReactiveProperty<bool> CheckReijiroIsEnable { get; set; }
        public ReactiveProperty<bool> CheckReijiroIsChecked { get; set; }
        
        //操作関連
        public ReactiveProperty<bool> ClickRadioSingle { get; set; }
        public ReactiveProperty<bool> ClickRadioDouble { get; set; }
        public ReactiveProperty<string> OpeKey { get; set; }
        public ReactiveProperty<string> ModiferKey { get; set; }
        public ReactiveProperty<string> ModiferKeyDouble { get; set; }
        /// <summary>
        /// Each hotkey is kept twice: the string property is the label shown to the user, and the
        /// Key property is the value SaveSettings copies into Si.
        /// </summary>
        public ReactiveProperty<Key> OpeTag { get; set; }
        public ReactiveProperty<Key> ModifierTag { get; set; }
        public ReactiveProperty<Key> ModiferTagDouble { get; set; }
        /// <summary>
        /// Held as strings from text boxes; SaveSettings parses them with int.Parse and
        /// range-checks them before storing.
        /// </summary>
        public ReactiveProperty<string> Interval { get; set; }
        public ReactiveProperty<string> DoubleTapInterval { get; set; }

        public ReactiveProperty<string> StartupText { get; set; }

        /// <summary>
        /// Invoked by OnClick_SaveButton after saving and must be assigned before the Save command
        /// runs; if it is null, the call throws inside that handler's try block and is only logged.
        /// </summary>
        public Action CloseAction { get; set; }
        

        public ReactiveProperty<bool> IntervalBox_IsFocused { get; set; } = new ReactiveProperty<bool>();

        public ReactiveProperty<bool> Modifer_IsFocused { get; set; } = new ReactiveProperty<bool>();
        public ReactiveProperty<bool> DoubleModifer_IsFocused { get; set; } = new ReactiveProperty<bool>();

        public ReactiveProperty<bool> Ope_IsFocused { get; set; } = new ReactiveProperty<bool>();

        /// <summary>
        /// smodel handles startup registration, the web and update actions, and supplies the
        /// StartupText object; dicModels reports which dictionary data exists via CheckDictData.
        /// </summary>
        readonly SettingWindowsModel smodel = new SettingWindowsModel();
        readonly LicenseOperator lo = new LicenseOperator();
        readonly DictionaryModels dicModels = new DictionaryModels();
        readonly ManageTempFile mtf = new ManageTempFile();
        /// <summary>
        /// Every property and command subscription created in the constructor is added here with
        /// AddTo, so disposing this container releases them together.
        /// </summary>
        readonly  CompositeDisposable disposables = new CompositeDisposable();

        public ReactiveCommand PurchaseButton { get; } = new ReactiveCommand();
        public ReactiveCommand LicenseButton { get; } = new ReactiveCommand();
        public ReactiveCommand ResetButton { get; } = new ReactiveCommand();
        public ReactiveCommand CloseButton { get; } = new ReactiveCommand();
        public ReactiveCommand StartupButton { get; } = new ReactiveCommand();
        public ReactiveCommand SaveButton { get; } = new ReactiveCommand();
        public ReactiveCommand WebButton { get; } = new ReactiveCommand();
        public ReactiveCommand UpdateCheckButton { get; } = new ReactiveCommand();

        /// <summary>
        /// Builds both font lists, fills the font-size choices, creates every reactive property,
        /// and subscribes each of the eight commands to its handler. Its last step replaces
        /// StartupText with the object from smodel.StartupText, so later writes in Loaded go to
        /// that object rather than the one created and added to disposables earlier.
        /// </summary>
        public SettingWindowViewModel()
        {
            //フォント選択のルーチンで部分的に取得
            this.FontList_ja = GetLocalFontList().OrderBy(s => s.Source);

            //初期化用のseu
            this.FontList = Fonts.SystemFontFamilies.OrderBy(s => s.Source);
            // Offers sizes from "6" to "20" in steps of two; SaveSettings parses whichever string
            // ends up in FontSize.
            ComboFontSize = new ReactiveCollection<string>
            {
                "6",
                "8",
                "10",
                "12",
                "14",
                "16",
                "18",
                "20"

            };


            // Each property starts at its type's default value (null for strings, false for bools,
            // Key.None for keys) until Loaded calls SetSettigs and InitDicCheckBox.
            FontName = new ReactiveProperty<string>().AddTo(disposables);
            FontName_ja = new ReactiveProperty<string>().AddTo(disposables);

            FontSizeIndex = new ReactiveProperty<string>().AddTo(disposables);
            FontSize = new ReactiveProperty<string>().AddTo(disposables);

            VersionStr = new ReactiveProperty<string>().AddTo(disposables);

            RadioEJDictIsEnable = new ReactiveProperty<bool>().AddTo(disposables);
            RadioEijiroIsEnable = new ReactiveProperty<bool>().AddTo(disposables);
           
            RadioEJDictIsChecked = new ReactiveProperty<bool>().AddTo(disposables);
            RadioEijiroIsChecked = new ReactiveProperty<bool>().AddTo(disposables);

            CheckEijiroIsEnable = new ReactiveProperty<bool>().AddTo(disposables);
            CheckEijiroIsChecked =new ReactiveProperty<bool>().AddTo(disposables);

            CheckWaeijiroIsEnable = new ReactiveProperty<bool>().AddTo(disposables);
            CheckWaeijiroIsChecked = new ReactiveProperty<bool>().AddTo(disposables);
            CheckRyakugoroIsEnable = new ReactiveProperty<bool>().AddTo(disposables);
            CheckRyakugoroIsChecked = new ReactiveProperty<bool>().AddTo(disposables);
            CheckReijiroIsEnable = new ReactiveProperty<bool>().AddTo(disposables);
            CheckReijiroIsChecked = new ReactiveProperty<bool>().AddTo(disposables);

            ClickRadioSingle = new ReactiveProperty<bool>().AddTo(disposables);
            ClickRadioDouble = new ReactiveProperty<bool>().AddTo(disposables);
            OpeKey = new ReactiveProperty<string>().AddTo(disposables);
            ModiferKey = new ReactiveProperty<string>().AddTo(disposables);
            ModiferKeyDouble = new ReactiveProperty<string>().AddTo(disposables);
            OpeTag = new ReactiveProperty<Key>().AddTo(disposables);
            ModifierTag = new ReactiveProperty<Key>().AddTo(disposables);
            ModiferTagDouble = new ReactiveProperty<Key>().AddTo(disposables);

            Interval = new ReactiveProperty<string>().AddTo(disposables);
            DoubleTapInterval = new ReactiveProperty<string>().AddTo(disposables);

            StartupText = new ReactiveProperty<string>().ToReactiveProperty().AddTo(disposables);

            IntervalBox_IsFocused = new ReactiveProperty<bool>().AddTo(disposables);
            Modifer_IsFocused = new ReactiveProperty<bool>().AddTo(disposables);
            DoubleModifer_IsFocused = new ReactiveProperty<bool>().AddTo(disposables);
            Ope_IsFocused = new ReactiveProperty<bool>().AddTo(disposables);
           

            // FontSizeIndex is given "4" here, before any settings are loaded.
            FontSizeIndex.Value = "4";

            //コマンド登録
            PurchaseButton.Subscribe(() => OnClick_PurchaseButton())
                .AddTo(disposables);
            LicenseButton.Subscribe(() => OnClick_LicenseButton())
                .AddTo(disposables);
            ResetButton.Subscribe(() => OnClick_ResetButton())
                .AddTo(disposables);
            CloseButton.Subscribe(() => OnClick_CloseButton())
                .AddTo(disposables);
            StartupButton.Subscribe(() => OnClick_StartupButton())
                .AddTo(disposables);
            SaveButton.Subscribe(() => OnClick_SaveButton())
                .AddTo(disposables);
            WebButton.Subscribe(() => OnClick_WebButton())
                .AddTo(disposables);
            // The update-check command is the last subscription; StartupText is swapped for
            // smodel's object only after all commands are wired.
            UpdateCheckButton.Subscribe(() => OnClick_UpdateCheckButton())
                .AddTo(disposables);
            
            //caliburn unity使ってないのでBootStrapperで呼ばれないので別途取得、設定                
            //settingWindowModelの初期化
            StartupText = smodel.StartupText;
        }

        //操作関連
        private void OnClick_PurchaseButton()
        {
            // Opens the purchase page through smodel and then writes a log entry.
            smodel.OpenRapidDictPurcahseWeb();
            logger.Info(":");

        }
        /// <summary>
        /// Re-evaluates dictionary availability after the license dialog closes. It saves, shows
        /// the dialog modally, sets enable flags by Si.la, checks dictionary data, sets the
        /// checkboxes and saves again. Any exception is caught and logged, so a failure part-way
        /// leaves the earlier assignments in place.
        /// </summary>
        private void OnClick_LicenseButton()
        {
            try
            {
                // Saving first copies the window's current values into Si before the dialog is
                // opened.
                SaveSettings();

                LicenseChecker lc = new LicenseChecker();
                // ShowDialog blocks until the LicenseChecker window closes, so Si.la is read only
                // after the dialog is done.
                lc.ShowDialog();


                // When Si.la is true, every dictionary radio and checkbox is enabled and every
                // Si.use* flag is turned on.
                if (Si.la==true)
                {
                    RadioEJDictIsEnable.Value = true;
                    RadioEijiroIsEnable.Value = true;
                    CheckEijiroIsEnable.Value = true;
                    CheckReijiroIsEnable.Value = true;
                    CheckRyakugoroIsEnable.Value = true;                    
                    CheckWaeijiroIsEnable.Value = true;

                    // SaveSettings at the end of this method overwrites these flags, except
                    // useRuijiro, with the checkbox states, so only useRuijiro keeps the value set
                    // here when that save is reached.
                    Si.useMainEijiro = true;
                    Si.useEijiro = true;
                    Si.useReijiro = true;
                    Si.useRuijiro = true;
                    Si.useRyakugoro = true;
                    Si.useWaeijiro = true;
                }
                else
                {
                    //辞書データの使用制限
                    RadioEijiroIsEnable.Value = false;
                    // The EJDict radio is left enabled in this branch, so it stays the one
                    // dictionary choice still available.
                    CheckEijiroIsEnable.Value = false;
                    CheckReijiroIsEnable.Value = false;
                    CheckRyakugoroIsEnable.Value = false;                    
                    CheckWaeijiroIsEnable.Value = false;
 
                    //RadioEJDictIsCheckedだとsettings.jsonを上手く書き込めない。
                    RadioEijiroIsChecked.Value = false;

                    // As in the other branch, the final SaveSettings rewrites these flags from the
                    // checkboxes; only useRuijiro keeps the false set here.
                    Si.useMainEijiro = false;
                    Si.useEijiro = false;
                    Si.useReijiro= false;
                    Si.useRuijiro = false;
                    Si.useRyakugoro = false;                    
                    Si.useWaeijiro = false;

                    
                }

                //辞書ファイルの有無を確認
                    CheckBoxStatus cStatus = dicModels.CheckDictData();
                    // Availability is checked after the license branch, so missing data disables
                    // the radios even if the license branch had just enabled them.
                    if (cStatus.modelEJDicRadio == false && cStatus.modelEijiroRadio == false)
                    {
                    RadioEJDictIsChecked.Value = false;
                    RadioEJDictIsEnable.Value = false;
                    RadioEijiroIsChecked.Value = false;
                    RadioEijiroIsEnable.Value = false;

                    logger.Info("!cStatus.modelEJDicRadio && !cStatus.modelEijiroRadio.");
                    MessageBox.Show("辞書データが見つかりません。\n\r dictionaryフォルダに辞書ファイルがあるかご確認ください。","エラー",MessageBoxButton.OK, MessageBoxImage.Error);
                    // Returning here skips SetDicCheckBox and the second SaveSettings, so Si keeps
                    // the values from the first save and the branch above.
                    return;
                    }

                    // Sets the radios and checkboxes from what CheckDictData found, which can
                    // differ from what the license branch allowed.
                    SetDicCheckBox(cStatus);

                    // This second save writes the new checkbox and radio states into Si and then
                    // refreshes the displayed values through SetSettigs.
                    SaveSettings();
            }
            catch (Exception ex)
            {
                // Only the message is logged; the exception is not rethrown, so the window stays
                // open.
                logger.Error(ex.Message);
            }
        }

        /// <summary>
        /// Restores defaults only after the user confirms with Yes; choosing No changes nothing.
        /// </summary>
        private void OnClick_ResetButton()
        {
            MessageBoxResult result = MessageBox.Show("初期設定に戻しますか？","リセット",MessageBoxButton.YesNo,MessageBoxImage.Question);
            // Settings are rebuilt only when Si.DeleteSettingFile returns true; on false the
            // handler logs, tells the user and stops before touching any property.
            if (result == MessageBoxResult.Yes)
            {

                //SettignはjsonFileを削除して再構築
                if(!Si.DeleteSettingFile())
                {
                    logger.Error("settings.jsonの削除に失敗。");
                    MessageBox.Show("設定の初期化に失敗しました。","確認", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                // SetSettigs first loads the values now held in Si into the window, and
                // SaveSettings then validates them and writes them back, so the window and Si
                // agree afterwards.
                SetSettigs();
                SaveSettings();

                MessageBox.Show("初期設定に戻しました。", "確認", MessageBoxButton.OK, MessageBoxImage.Information);

            }
        }

      

        /// <summary>
        /// Saves and closes the window. If SaveSettings throws, for example because FontSize holds
        /// text int.Parse cannot read, CloseAction is skipped and the window stays open with only a
        /// log entry.
        /// </summary>
        private void OnClick_SaveButton()
        {
            try
            {
                SaveSettings();
                // Reached only after SaveSettings returned without an exception.
                CloseAction();
                
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message);
            }
        }

        /// <summary>
        /// Delegates the startup toggle to smodel. StartupText is set only in Loaded, so the label
        /// is not refreshed here.
        /// </summary>
        private void OnClick_StartupButton()
        {
            smodel.StartupRegister();
        }

        private void OnClick_CloseButton()
        {
            
        }

        /// <summary>
        /// Delegates to smodel.OpenWeb with no other state change.
        /// </summary>
        private void OnClick_WebButton()
        {
            smodel.OpenWeb();
        }

        /// <summary>
        /// Delegates to smodel.UpdateCheck with no other state change.
        /// </summary>
        private void OnClick_UpdateCheckButton()
        {
            smodel.UpdateCheck();
        }




        /// <summary>
        /// Copies the window's values into Si: the hotkeys, the single/double radio flags, the
        /// fonts, the dictionary choices and the two intervals, which are range-checked. It ends by
        /// calling SetSettigs, so the window then shows the values actually stored, such as a reset
        /// interval.
        /// </summary>
        public void SaveSettings()
        {
            logger.Info("start.");
            Si.modifier_key = ModifierTag.Value;
            Si.operation_key = OpeTag.Value;
            Si.double_modifier_key = ModiferTagDouble.Value;
            Si.double_modifier_key_radio = ClickRadioDouble.Value;
            Si.single_modifier_key_radio = ClickRadioSingle.Value;
            
            Si.font_name = FontName.Value;
            Si.font_name_ja = FontName_ja.Value;
            // int.Parse throws on null or non-numeric text; callers catch this in the license and
            // save handlers but not in the reset handler.
            Si.font_size = int.Parse(FontSize.Value);

            //辞書切替え            
            Si.useMainEijiro = RadioEijiroIsChecked.Value;
           
            // The EJDict and Eijiro radios are saved as two separate flags, so both can end up
            // false.
            Si.useEJdict = RadioEJDictIsChecked.Value;

            Si.useEijiro = CheckEijiroIsChecked.Value;
            Si.useRyakugoro =CheckRyakugoroIsChecked.Value;
            Si.useReijiro = CheckReijiroIsChecked.Value;
            Si.useWaeijiro = CheckWaeijiroIsChecked.Value;
            
            // A null Interval leaves Si.sendKeyInterval unchanged. Non-numeric text makes
            // int.Parse throw before any range check.
            if(Interval.Value != null)
            {
                int interval = int.Parse(Interval.Value);
                // Accepted range is 1 to 2000 ms inclusive. For example "2500" fails the check, so
                // 600 is stored and a message is shown, while "2000" is stored as is.
                if (interval < 1 || interval > 2000)
                {
                    interval = 600;
                    MessageBox.Show("Ctrl+Cまでのインターバル数値が範囲外のため600msecにセットし保存されました。", "情報", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                Si.sendKeyInterval = interval;
            }

            // The double-tap interval follows the same pattern with its own bounds and default.
            if (DoubleTapInterval.Value != null)
            {
                int interval = int.Parse(DoubleTapInterval.Value);
                // Accepted range is 1 to 6000 ms. For example "0" is replaced by 300 with a
                // message, and "6000" is kept.
                if (interval < 1 || interval > 6000)
                {
                    interval = 300;
                    MessageBox.Show("ダブルタップのインターバル数値が範囲外のため300msecにセットし保存されました。", "情報", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                Si.doubleTapInterval = interval;
            }
            

            // Re-reading Si here replaces typed text with the stored value; for example an
            // Interval of "0" comes back as "600".
            SetSettigs();
            
            logger.Info("end.");
        }

        /// <summary>
        /// Enables every dictionary control, clears the dictionary file names in Si and copies the
        /// Si.use* flags into the checkboxes. Loaded calls it before checking data and license,
        /// which can then disable controls again.
        /// </summary>
        void InitDicCheckBox()
        {
            RadioEJDictIsEnable.Value = true;
            RadioEijiroIsEnable.Value = true;
            
            CheckEijiroIsEnable.Value = true;            
            CheckReijiroIsEnable.Value = true;
            CheckRyakugoroIsEnable.Value = true;            
            CheckWaeijiroIsEnable.Value = true;
            
            // Each file name is reset to an empty string every time this runs.
            Si.filenameEijiro = string.Empty;
            Si.filenameRyakugoro = string.Empty;
            Si.filenameReijiro = string.Empty;
            Si.filenameRuijiro = string.Empty;
            Si.filenameWaeijiro = string.Empty;
            Si.filenameEJdict = string.Empty;

            
            
            
            // Only one radio is set from Si. When useMainEijiro is true, the Eijiro radio is
            // checked and the EJDict radio is left as it was. Otherwise only the EJDict radio is
            // set from useEJdict.
            if (Si.useMainEijiro)
            {
                RadioEijiroIsChecked.Value = Si.useMainEijiro;
            }
            else
            {
                RadioEJDictIsChecked.Value = Si.useEJdict;
            }
            CheckEijiroIsChecked.Value = Si.useEijiro;
            CheckRyakugoroIsChecked.Value = Si.useRyakugoro;
            CheckReijiroIsChecked.Value = Si.useReijiro;
            CheckWaeijiroIsChecked.Value = Si.useWaeijiro;
            logger.Info("end.");

        }

        /// <summary>
        /// Maps a CheckBoxStatus onto the controls. Eijiro wins the radio when available; otherwise
        /// EJDict is checked even if its own flag is false. Both callers return earlier when both
        /// radio flags are false, so that case does not reach here. Each checkbox mirrors its
        /// matching flag.
        /// </summary>
        void SetDicCheckBox(CheckBoxStatus cs )
        {
            // Exactly one of the two radios is checked after this if/else.
            if (cs.modelEijiroRadio == true)
            {
                RadioEijiroIsChecked.Value = true;
                RadioEJDictIsChecked.Value = false;
            }
            else
            {
                RadioEijiroIsChecked.Value = false;
                RadioEJDictIsChecked.Value = true;
            }
            if (cs.modelEijiroCheckbox == true)
            {
                CheckEijiroIsChecked.Value = true;
            }
            else
            {
                CheckEijiroIsChecked.Value = false;
            }
            if (cs.modelReijiroCheckbox == true)
            {
                CheckReijiroIsChecked.Value = true;
            }
            else
            {
                CheckReijiroIsChecked.Value = false;
            }
            if (cs.modelWaeijiroCheckbox == true)
            {
                CheckWaeijiroIsChecked.Value = true;
            }
            else
            {
                CheckWaeijiroIsChecked.Value = false;
            }
            if (cs.modelRyakugoroCheckbox == true)
            {
                CheckRyakugoroIsChecked.Value = true;
            }
            else
            {
                CheckRyakugoroIsChecked.Value = false;
            }
            logger.Info("end.");
        }

        /// <summary>
        /// Loads Si values into the window properties, turning numbers into strings and keys into
        /// labels. It only reads Si and never writes it; SaveSettings does the writing.
        /// </summary>
        private void SetSettigs()
        {
            //定義一覧初期化
            //コンボボックス
            FontSize.Value = Si.font_size.ToString();

            //テキストボックス
            Interval.Value = Si.sendKeyInterval.ToString();
            FontName.Value = Si.font_name;
            FontName_ja.Value = Si.font_name_ja;

            //修飾キー設定 IsChecked
            //テキストブロック
            ModifierTag.Value = Si.modifier_key;
            // Labels here come from Key.ToString, so Key.LeftCtrl shows as "LeftCtrl", while the
            // key-down handler writes short labels such as "Lctrl" for the same key.
            ModiferKey.Value = Si.modifier_key.ToString();
            OpeTag.Value = Si.operation_key;
            OpeKey.Value = Si.operation_key.ToString();
            ModiferTagDouble.Value = Si.double_modifier_key;
            ModiferKeyDouble.Value = Si.double_modifier_key.ToString();

            // The two radio flags come straight from Si, so nothing here makes them exclusive of
            // each other.
            ClickRadioDouble.Value = Si.double_modifier_key_radio;
            ClickRadioSingle.Value = Si.single_modifier_key_radio;
            Interval.Value = Si.sendKeyInterval.ToString();
            DoubleTapInterval.Value = Si.doubleTapInterval.ToString();
            logger.Info("End.");
        }
        /// <summary>
        /// Returns the installed families that have a family name tagged with the current culture's
        /// language. For example, under culture "ja-JP" a family is kept only if its FamilyNames
        /// has a ja-jp entry; families with only an English name are left out.
        /// </summary>
        private ICollection<FontFamily> GetLocalFontList()
        {
            // The language comes from the current thread's culture name, so the list depends on
            // the thread that builds the view model.
            var lang = XmlLanguage.GetLanguage(Thread.CurrentThread.CurrentCulture.Name);
            
            List<FontFamily> fontList = new List<FontFamily>();
            foreach (FontFamily family in Fonts.SystemFontFamilies)
            {
                //国際化対応用にディクショナリからlang.value=ja-jpに変更
                foreach (KeyValuePair<XmlLanguage, string> name in family.FamilyNames)
                {
                    // The break stops the inner loop at the first match, so each family is added
                    // at most once even if several of its names match.
                    if (name.Key == lang)
                    {                        
                        fontList.Add(family);
                        break;
                    }                   
                }
            }            
            return fontList;
        }
        /// <summary>
        /// Must run after construction so the window shows stored settings. Because it is async,
        /// the steps after awaiting lo.CheckLicenseMain run when that task completes, after the
        /// method has already returned to its caller.
        /// </summary>
        internal async void Loaded()
        {
            logger.Info("[SettingVM Loarded] start.");
            
            //setting.jsonからデフォルト値取得
            SetSettigs();

            //辞書チェックボックスを初期化
            InitDicCheckBox();

            //起動登録表示
            if (smodel.CheckStartupRegisted())
            {
                // True from CheckStartupRegisted makes the button offer removal; otherwise it
                // offers registration.
                StartupText.Value = "スタートアップから削除";
            }
            else
            {
                StartupText.Value = "スタートアップに登録";
            }

            //バージョンアップデート用の文字列に登録
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            VersionStr.Value = "Ver " + version.Major.ToString() + "." + version.Minor.ToString() + "." + version.Build.ToString();

            //辞書ファイルの存在確認
            CheckBoxStatus cStatus = dicModels.CheckDictData();
            // When neither radio's data exists, both radios are unchecked and disabled, an error
            // is shown, and the license check below is never reached.
            if (cStatus.modelEJDicRadio == false && cStatus.modelEijiroRadio == false)
            {
                RadioEJDictIsChecked.Value = false;
                RadioEJDictIsEnable.Value = false;
                RadioEijiroIsChecked.Value = false;
                RadioEijiroIsEnable.Value = false;

                logger.Info("!cStatus.modelEJDicRadio && !cStatus.modelEijiroRadio.");
                MessageBox.Show("辞書データが見つかりません。\n\r dictionaryフォルダに辞書ファイルがあるかご確認ください。","エラー",MessageBoxButton.OK,MessageBoxImage.Error);
                
                return;

            }


            //ライセンス有無を確認
            Ans ans = await this.lo.CheckLicenseMain();
            // Any result other than Ans.ACK limits the window to EJDict: that radio is enabled and
            // checked, and the other dictionary controls are disabled. Si is not changed here, so
            // the restriction reaches Si only on the next save.
            if ( ans != Ans.ACK)
            {
                RadioEJDictIsEnable.Value = true;
                RadioEijiroIsEnable.Value = false;
                CheckEijiroIsEnable.Value = false;
                CheckReijiroIsEnable.Value = false;
                CheckRyakugoroIsEnable.Value = false;
                CheckWaeijiroIsEnable.Value = false;
                RadioEJDictIsChecked.Value = true;


                logger.Info("ans = " + ans.ToString());
            }
        }

        /// <summary>
        /// Blocks typed input with no digit: e.Handled = true stops the text from entering the box.
        /// For example "a" is rejected and "7" passes, and any text containing at least one digit
        /// passes.
        /// </summary>
        internal void intervalBox_PreviewTextInput(System.Windows.Input.TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[0-9]");
            e.Handled = !regex.IsMatch(e.Text);
        }

        /// <summary>
        /// Turns a raw virtual-key code into a WPF Key and, for each focused field, updates both
        /// the label and the Key value when the key is in that field's list. Keys not listed leave
        /// the fields unchanged. The three blocks are separate ifs, so if more than one flag is
        /// set, each matching field updates.
        /// </summary>
        internal void InterceptKeyboardSettings_KeyDownEvent(InterceptKeyboard.OriginalKeyEventArg e)
        {
            // The single modifier accepts left/right Win, Ctrl or Shift, or F1–F12.
            if (this.modiferIsFocused == true)
            {
                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.RWin)
                {
                    ModiferKey.Value = "Rwin";
                    ModifierTag.Value = Key.RWin;
                }
                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.LWin)
                {
                    ModiferKey.Value = "Lwin";
                    ModifierTag.Value = Key.LWin;
                }
                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.LeftCtrl)
                {
                    ModiferKey.Value = "Lctrl";
                    ModifierTag.Value = Key.LeftCtrl;
                }
                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.RightCtrl)
                {
                    ModiferKey.Value = "Rctrl";
                    ModifierTag.Value = Key.RightCtrl;
                }
                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.LeftShift)
                {
                    ModiferKey.Value = "Lshift";
                    ModifierTag.Value = Key.LeftShift;
                }
                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.RightShift)
                {
                    ModiferKey.Value = "Rshift";
                    ModifierTag.Value = Key.RightShift;
                }

                // A function key acts as the whole hotkey, so choosing one clears the operation
                // key to an empty label and Key.None. Modifier keys above leave the operation key
                // alone.
                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.F1)
                {
                    ModiferKey.Value = "F1";
                    ModifierTag.Value = Key.F1;
                    OpeKey.Value = "";
                    OpeTag.Value = Key.None;
                }
                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.F2)
                {
                    ModiferKey.Value = "F2";
                    ModifierTag.Value = Key.F2;
                    OpeKey.Value = "";
                    OpeTag.Value = Key.None;
                }
                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.F3)
                {
                    ModiferKey.Value = "F3";
                    ModifierTag.Value = Key.F3;
                    OpeKey.Value = "";
                    OpeTag.Value = Key.None;
                }
                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.F4)
                {
                    ModiferKey.Value = "F4";
                    ModifierTag.Value = Key.F4;
                    OpeKey.Value = "";
                    OpeTag.Value = Key.None;
                }
                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.F5)
                {
                    ModiferKey.Value = "F5";
                    ModifierTag.Value = Key.F5;
                    OpeKey.Value = "";
                    OpeTag.Value = Key.None;
                }
                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.F6)
                {
                    ModiferKey.Value = "F6";
                    ModifierTag.Value = Key.F6;
                    OpeKey.Value = "";
                    OpeTag.Value = Key.None;
                }
                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.F7)
                {
                    ModiferKey.Value = "F7";
                    ModifierTag.Value = Key.F7;
                    OpeKey.Value = "";
                    OpeTag.Value = Key.None;
                }
                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.F8)
                {
                    ModiferKey.Value = "F8";
                    ModifierTag.Value = Key.F8;
                    OpeKey.Value = "";
                    OpeTag.Value = Key.None;
                }
                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.F9)
                {
                    ModiferKey.Value = "F9";
                    ModifierTag.Value = Key.F9;
                    OpeKey.Value = "";
                    OpeTag.Value = Key.None;
                }
                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.F10)
                {
                    ModiferKey.Value = "F10";
                    ModifierTag.Value = Key.F10;
                    OpeKey.Value = "";
                    OpeTag.Value = Key.None;
                }
                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.F11)
                {
                    ModiferKey.Value = "F11";
                    ModifierTag.Value = Key.F11;
                    OpeKey.Value = "";
                    OpeTag.Value = Key.None;
                }
                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.F12)
                {
                    ModiferKey.Value = "F12";
                    ModifierTag.Value = Key.F12;
                    OpeKey.Value = "";
                    OpeTag.Value = Key.None;
                }
            }


            // The operation key accepts letters A–Z, top-row digits 0–9 and numpad 0–9. Numpad
            // keys get a "num" prefix, so NumPad3 is shown as "num3".
            if (this.opeIsFocused == true)
            {
                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.A)
                {
                    OpeKey.Value = "A";
                    OpeTag.Value = Key.A;
                }
                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.B)
                {
                    OpeKey.Value = "B";
                    OpeTag.Value = Key.B;
                }
                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.C)
                {
                    OpeKey.Value = "C";
                    OpeTag.Value = Key.C;
                }
                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.D)
                {
                    OpeKey.Value = "D";
                    OpeTag.Value = Key.D;
                }

                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.E)
                {
                    OpeKey.Value = "E";
                    OpeTag.Value = Key.E;
                }
                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.F)
                {
                    OpeKey.Value = "F";
                    OpeTag.Value = Key.F;
                }
                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.G)
                {
                    OpeKey.Value = "G";
                    OpeTag.Value = Key.G;
                }
                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.H)
                {
                    OpeKey.Value = "H";
                    OpeTag.Value = Key.H;
                }
                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.I)
                {
                    OpeKey.Value = "I";
                    OpeTag.Value = Key.I;
                }
                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.J)
                {
                    OpeKey.Value = "J";
                    OpeTag.Value = Key.J;
                }

                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.K)
                {
                    OpeKey.Value = "K";
                    OpeTag.Value = Key.K;
                }
                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.L)
                {
                    OpeKey.Value = "L";
                    OpeTag.Value = Key.L;
                }
                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.M)
                {
                    OpeKey.Value = "M";
                    OpeTag.Value = Key.M;
                }
                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.N)
                {
                    OpeKey.Value = "N";
                    OpeTag.Value = Key.N;
                }
                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.O)
                {
                    OpeKey.Value = "O";
                    OpeTag.Value = Key.O;
                }
                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.P)
                {
                    OpeKey.Value = "P";
                    OpeTag.Value = Key.P;
                }
                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.Q)
                {
                    OpeKey.Value = "Q";
                    OpeTag.Value = Key.Q;
                }
                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.R)
                {
                    OpeKey.Value = "R";
                    OpeTag.Value = Key.R;
                }
                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.S)
                {
                    OpeKey.Value = "S";
                    OpeTag.Value = Key.S;
                }
                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.T)
                {
                    OpeKey.Value = "T";
                    OpeTag.Value = Key.T;
                }
                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.U)
                {
                    OpeKey.Value = "U";
                    OpeTag.Value = Key.U;
                }
                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.V)
                {
                    OpeKey.Value = "V";
                    OpeTag.Value = Key.V;
                }
                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.W)
                {
                    OpeKey.Value = "W";
                    OpeTag.Value = Key.W;
                }
                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.X)
                {
                    OpeKey.Value = "X";
                    OpeTag.Value = Key.X;
                }

                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.Y)
                {
                    OpeKey.Value = "Y";
                    OpeTag.Value = Key.Y;
                }
                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.Z)
                {
                    OpeKey.Value = "Z";
                    OpeTag.Value = Key.Z;
                }
                // 数字
                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.D0)
                {
                    OpeKey.Value = "0";
                    OpeTag.Value = Key.D0;
                }
                // Top-row digits map to their plain character, so Key.D1 is shown as "1".
                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.D1)
                {
                    OpeKey.Value = "1";
                    OpeTag.Value = Key.D1;
                }
                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.D2)
                {
                    OpeKey.Value = "2";
                    OpeTag.Value = Key.D2;
                }
                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.D3)
                {
                    OpeKey.Value = "3";
                    OpeTag.Value = Key.D3;
                }
                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.D4)
                {
                    OpeKey.Value = "4";
                    OpeTag.Value = Key.D4;
                }
                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.D5)
                {
                    OpeKey.Value = "5";
                    OpeTag.Value = Key.D5;
                }
                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.D6)
                {
                    OpeKey.Value = "6";
                    OpeTag.Value = Key.D6;
                }
                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.D7)
                {
                    OpeKey.Value = "7";
                    OpeTag.Value = Key.D7;
                }
                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.D8)
                {
                    OpeKey.Value = "8";
                    OpeTag.Value = Key.D8;
                }
                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.D9)
                {
                    OpeKey.Value = "9";
                    OpeTag.Value = Key.D9;
                }

                //テンキー
                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.NumPad0)
                {
                    OpeKey.Value = "num0";
                    OpeTag.Value = Key.NumPad0;
                }
                // Numpad keys keep their own Key values, distinct from the top-row D0–D9 entries
                // above.
                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.NumPad1)
                {
                    OpeKey.Value = "num1";
                    OpeTag.Value = Key.NumPad1;
                }
                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.NumPad2)
                {
                    OpeKey.Value = "num2";
                    OpeTag.Value = Key.NumPad2;
                }
                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.NumPad3)
                {
                    OpeKey.Value = "num3";
                    OpeTag.Value = Key.NumPad3;
                }

                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.NumPad4)
                {
                    OpeKey.Value = "num4";
                    OpeTag.Value = Key.NumPad4;
                }
                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.NumPad5)
                {
                    OpeKey.Value = "num5";
                    OpeTag.Value = Key.NumPad5;
                }
                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.NumPad6)
                {
                    OpeKey.Value = "num6";
                    OpeTag.Value = Key.NumPad6;
                }
                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.NumPad7)
                {
                    OpeKey.Value = "num7";
                    OpeTag.Value = Key.NumPad7;
                }
                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.NumPad8)
                {
                    OpeKey.Value = "num8";
                    OpeTag.Value = Key.NumPad8;
                }
                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.NumPad9)
                {
                    OpeKey.Value = "num9";
                    OpeTag.Value = Key.NumPad9;
                }

            }

            // The double-tap modifier accepts only the six Win, Ctrl and Shift keys; function keys
            // are ignored here.
            if (this.doubleModiferIsFocused == true)
            {
                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.RWin)
                {
                    ModiferKeyDouble.Value = "Rwin";
                    ModiferTagDouble.Value = Key.RWin;
                }
                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.LWin)
                {
                    ModiferKeyDouble.Value = "Lwin";
                    ModiferTagDouble.Value = Key.LWin;
                }
                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.LeftCtrl)
                {
                    ModiferKeyDouble.Value = "Lctrl";
                    ModiferTagDouble.Value = Key.LeftCtrl;
                }
                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.RightCtrl)
                {
                    ModiferKeyDouble.Value = "Rctrl";
                    ModiferTagDouble.Value = Key.RightCtrl;
                }
                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.LeftShift)
                {
                    ModiferKeyDouble.Value = "Lshift";
                    ModiferTagDouble.Value = Key.LeftShift;
                }
                if (KeyInterop.KeyFromVirtualKey(e.KeyCode) == Key.RightShift)
                {
                    ModiferKeyDouble.Value = "Rshift";
                    ModiferTagDouble.Value = Key.RightShift;
                }
            }
        }

        /// <summary>
        /// Each GotFocused/LostFocused pair sets or clears exactly one flag, which opens or closes
        /// key capture for that field in InterceptKeyboardSettings_KeyDownEvent.
        /// </summary>
        internal void Modifer_GotFocused()
        {
            this.modiferIsFocused = true;
        }

        internal void Modifer_LostFocused()
        {
            this.modiferIsFocused = false;
        }

        /// <summary>
        /// Enables capture of the operation key until Ope_LostFocused clears the flag.
        /// </summary>
        internal void Ope_GotFocused()
        {
            this.opeIsFocused = true;
        }

        internal void Ope_LostFocused()
        {
            this.opeIsFocused = false;
        }

        /// <summary>
        /// Enables capture of the double-tap modifier until DoubleModifer_LostFocused clears the
        /// flag.
        /// </summary>
        internal void DoubleModifer_GotFocused()
        {
            this.doubleModiferIsFocused = true;
        }

        internal void DoubleModifer_LostFocused()
        {
            this.doubleModiferIsFocused = false;
        }


    }
}
