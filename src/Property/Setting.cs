using System.Windows.Input;

namespace RapidDict.Property
{
    /// <summary>
    /// settings.json の中身。既定値は初回起動時の設定。
    /// ホットキーは Key の int 値で持つ。
    /// </summary>
    public class Setting
    {
        public double window_width { get; set; } = 640;
        public double window_height { get; set; } = 480;
        public int modifier_key { get; set; } = (int)Key.LeftCtrl;
        public int operation_key { get; set; } = (int)Key.None;
        public int double_modifier_key { get; set; } = (int)Key.LeftCtrl;
        public bool single_modifier_key_radio { get; set; } = false;
        public bool double_modifier_key_radio { get; set; } = true;
        public int sendKeyInterval { get; set; } = 600;
        public int doubleTapInterval { get; set; } = 300;
        public int font_size { get; set; } = 14;
        public string font_name { get; set; } = "Segoe UI";
        public string font_name_ja { get; set; } = "Meiryo";
        public bool useEJdict { get; set; } = true;
        public bool useMainEijiro { get; set; } = false;
        public bool useEijiro { get; set; } = false;
        public bool useWaeijiro { get; set; } = false;
        public bool useReijiro { get; set; } = false;
        public bool useRyakugoro { get; set; } = false;
        public bool useRuijiro { get; set; } = false;
        public bool first_time { get; set; } = true;
        public bool firsttimeEijiro { get; set; } = true;
        public bool detailBox { get; set; } = false;
    }
}
