using System.Windows;

namespace RapidDict
{
    /// <summary>
    /// Infomation.xaml の相互作用ロジック
    /// </summary>
    public partial class Infomation : Window
    {
        public Infomation()
        {
            InitializeComponent();
        }
    }
}
