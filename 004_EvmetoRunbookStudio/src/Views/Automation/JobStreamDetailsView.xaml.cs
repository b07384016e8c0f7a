/*
 * Dialog window that shows a job stream's details text with copy-to-clipboard and close buttons;
 * its DialogResult is bound both ways to the view model's.
 */
using System.Reactive.Disposables;
using Evmeto.RunbookStudio.ViewModels.Automation;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Automation;

/// <summary>
/// Non-generic base so the XAML root can name this window type, as XAML cannot state generic
/// arguments.
/// </summary>
public abstract class JobStreamDetailsViewBase : ReactiveWindow<JobStreamDetailsViewModel>;

/// <summary>
/// Interaction logic for JobStreamDetailsView.xaml
/// </summary>
public partial class JobStreamDetailsView : JobStreamDetailsViewBase
{
    public JobStreamDetailsView()
    {
        InitializeComponent();

        this.WhenActivated(cleanUp =>
        {
            this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(cleanUp);

            // Setting DialogResult on a window shown with ShowDialog closes it.
            this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult)
                .DisposeWith(cleanUp);

            this.OneWayBind(ViewModel, vm => vm.Details, v => v.DetailsBox.Text)
                .DisposeWith(cleanUp);

            this.BindCommand(ViewModel, vm => vm.CopyToClipboard, v => v.CopyToClipboardButton)
                .DisposeWith(cleanUp);

            this.BindCommand(ViewModel, vm => vm.Close, v => v.CloseButton)
                .DisposeWith(cleanUp);
        });

    }
}
