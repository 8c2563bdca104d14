using NLog;
using RapidDict.Property;
using System;
using System.IO;
using System.Text.Json;
using System.Windows.Input;

namespace RapidDict.Variable
{
    /// <summary>
    /// 実行中の設定。保存する値は Setting に持ち、%AppData%\RapidDict\settings.json に読み書きする。
    /// la, indivisualKey, filename* は実行中だけの値でファイルには書かない。
    /// </summary>
    public static class Si
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        private static Setting setting = new Setting();

        // 実行中だけの値
        public static bool la = false;
        public static string indivisualKey = null;
        public static string filenameEJdict = string.Empty;
        public static string filenameEijiro = string.Empty;
        public static string filenameWaeijiro = string.Empty;
        public static string filenameReijiro = string.Empty;
        public static string filenameRyakugoro = string.Empty;
        public static string filenameRuijiro = string.Empty;

        // 保存する値
        public static double window_width { get => setting.window_width; set => setting.window_width = value; }
        public static double window_height { get => setting.window_height; set => setting.window_height = value; }
        public static Key modifier_key { get => (Key)setting.modifier_key; set => setting.modifier_key = (int)value; }
        public static Key operation_key { get => (Key)setting.operation_key; set => setting.operation_key = (int)value; }
        public static Key double_modifier_key { get => (Key)setting.double_modifier_key; set => setting.double_modifier_key = (int)value; }
        public static bool single_modifier_key_radio { get => setting.single_modifier_key_radio; set => setting.single_modifier_key_radio = value; }
        public static bool double_modifier_key_radio { get => setting.double_modifier_key_radio; set => setting.double_modifier_key_radio = value; }
        public static int sendKeyInterval { get => setting.sendKeyInterval; set => setting.sendKeyInterval = value; }
        public static int doubleTapInterval { get => setting.doubleTapInterval; set => setting.doubleTapInterval = value; }
        public static int font_size { get => setting.font_size; set => setting.font_size = value; }
        public static string font_name { get => setting.font_name; set => setting.font_name = value; }
        public static string font_name_ja { get => setting.font_name_ja; set => setting.font_name_ja = value; }
        public static bool useEJdict { get => setting.useEJdict; set => setting.useEJdict = value; }
        public static bool useMainEijiro { get => setting.useMainEijiro; set => setting.useMainEijiro = value; }
        public static bool useEijiro { get => setting.useEijiro; set => setting.useEijiro = value; }
        public static bool useWaeijiro { get => setting.useWaeijiro; set => setting.useWaeijiro = value; }
        public static bool useReijiro { get => setting.useReijiro; set => setting.useReijiro = value; }
        public static bool useRyakugoro { get => setting.useRyakugoro; set => setting.useRyakugoro = value; }
        public static bool useRuijiro { get => setting.useRuijiro; set => setting.useRuijiro = value; }
        public static bool first_time { get => setting.first_time; set => setting.first_time = value; }
        public static bool firsttimeEijiro { get => setting.firsttimeEijiro; set => setting.firsttimeEijiro = value; }
        public static bool detailBox { get => setting.detailBox; set => setting.detailBox = value; }

        private static string SettingFile()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "RapidDict", "settings.json");
        }

        /// <summary>
        /// settings.json を読む。無い、または読めない時は既定値。
        /// </summary>
        public static void Load()
        {
            try
            {
                setting = new Setting();
                if (File.Exists(SettingFile()))
                {
                    setting = JsonSerializer.Deserialize<Setting>(File.ReadAllText(SettingFile())) ?? new Setting();
                }
            }
            catch (Exception e)
            {
                logger.Error("[Si.Load] " + e.Message);
            }
        }

        /// <summary>
        /// settings.json に書く。フォルダが無ければ作る。
        /// </summary>
        public static void Save()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(SettingFile()));
                File.WriteAllText(SettingFile(), JsonSerializer.Serialize(setting, new JsonSerializerOptions { WriteIndented = true }));
            }
            catch (Exception e)
            {
                logger.Error("[Si.Save] " + e.Message);
            }
        }

        /// <summary>
        /// settings.json を削除して既定値に戻す。削除できなかった時だけ false。
        /// </summary>
        public static bool DeleteSettingFile()
        {
            try
            {
                if (File.Exists(SettingFile()))
                {
                    File.Delete(SettingFile());
                }
            }
            catch (Exception e)
            {
                logger.Error("[Si.DeleteSettingFile] " + e.Message);
                return false;
            }
            setting = new Setting();
            return true;
        }
    }
}
