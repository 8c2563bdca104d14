using System.Windows;
using RapidDict.ViewModel;

namespace RapidDict
{
    /// <summary>
    /// LicenseChecker.xaml の相互作用ロジック
    /// </summary>
    public partial class LicenseChecker : Window
    {
        public LicenseChecker()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as LicenseWindowViewModel).Loaded();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
