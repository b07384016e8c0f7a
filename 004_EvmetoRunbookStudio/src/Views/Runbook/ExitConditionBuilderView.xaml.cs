using System.Reactive.Disposables.Fluent;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    /// <summary>
    /// Edits the condition that ends an activity's retry loop; OK is enabled while the condition
    /// is valid, and the first error is shown above it.
    /// </summary>
    public partial class ExitConditionBuilderView : ReactiveWindow<ExitConditionBuilderViewModel>
    {
        public ExitConditionBuilderView()
        {
            InitializeComponent();

            this.WhenActivated(cleanUp =>
            {
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, viewModel => viewModel.RetryCondition, view => view.RetryCondition.ViewModel)
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, viewModel => viewModel.ErrorMessage, view => view.ErrorText.Text)
                    .DisposeWith(cleanUp);

                this.BindCommand(ViewModel, vm => vm.SaveAndClose, v => v.SaveAndCloseButton)
                    .DisposeWith(cleanUp);

                this.Bind(ViewModel, viewModel => viewModel.DialogResult, view => view.DialogResult)
                    .DisposeWith(cleanUp);
            });
        }
    }
}
