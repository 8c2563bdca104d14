// Stand-in for the MaterialDesignThemes.Wpf package, which is not served here: only the member
// that SoftwareUpdater calls. With no DialogHost in the views, executing the command finds no
// handler and does nothing, as the real command does when no dialog is open.
using System.Windows.Input;

namespace MaterialDesignThemes.Wpf
{
    public class DialogHost
    {
        public static readonly RoutedCommand CloseDialogCommand = new RoutedCommand();
    }
}
