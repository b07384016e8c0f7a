using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Evmeto.RunbookStudio.Helpers;

public static class ApplicationStatus
{
    private static bool _isBusy;

    /// <summary>
    /// Shows the wait cursor until the dispatcher next goes idle, that is until the work started
    /// on the UI thread now has run. Without a running application nothing is shown.
    /// </summary>
    public static void IsBusy()
    {
        var dispatcher = Application.Current?.Dispatcher;
        if (_isBusy || dispatcher is null)
        {
            return;
        }

        _isBusy = true;
        Mouse.OverrideCursor = Cursors.Wait;
        dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
        {
            _isBusy = false;
            Mouse.OverrideCursor = null;
        }));
    }
}
