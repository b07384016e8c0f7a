/*
 * While the view is active, it copies the view model into DataContext and pushes its JobOutput
 * into the JobOutput control's Document. Both bindings are disposed through cleanUp on
 * deactivation.
 */
using ReactiveUI;
using ReactiveUI.Wpf;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;

namespace Evmeto.RunbookStudio.Views.Automation
{
    /// <summary>
    /// Interaction logic for RunbookJobOutputView.xaml
    /// </summary>
    public partial class RunbookJobOutputView : ReactiveUserControl<ViewModels.Automation.RunbookJobOutputViewModel>
    {
        public RunbookJobOutputView()
        {
            InitializeComponent();

            this.WhenActivated(cleanUp =>
            {
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(cleanUp);

                // The binding is one way, so changes made inside the control are never written
                // back to the view model.
                this.OneWayBind(ViewModel,
                            vm => vm.JobOutput,
                            v => v.JobOutput.Document)
                    .DisposeWith(cleanUp);
            });
        }
    }
}
