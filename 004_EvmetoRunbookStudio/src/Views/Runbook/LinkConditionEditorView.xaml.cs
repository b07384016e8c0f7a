/*
 * A dialog window for editing the condition on an activity link. The empty abstract base fixes
 * ReactiveWindow to the condition editor view model, which supplies the typed ViewModel and
 * activation. On activation, the root condition editor gets the view model's condition, the error
 * text follows ErrorMessage, and the save button runs SaveAndClose. All bindings are disposed on
 * deactivation.
 */
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Windows.Controls;

using Evmeto.RunbookStudio.ViewModels.Runbook;

using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    public abstract class ActivityLinkConditionEditorViewBase : ReactiveWindow<ActivityLinkConditionEditorViewModel> { }

    /// <summary>
    /// Interaction logic for LinkConditionEditorView.xaml
    /// </summary>
    public partial class LinkConditionEditorView : ActivityLinkConditionEditorViewBase
    {

        public LinkConditionEditorView()
        {
            InitializeComponent();

            this.WhenActivated(cleanUp =>
            {
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, viewModel => viewModel.LinkCondition, view => view.RootCondition.ViewModel)
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, viewModel => viewModel.ErrorMessage, view => view.ErrorText.Text)
                    .DisposeWith(cleanUp);

                this.BindCommand(ViewModel, vm => vm.SaveAndClose, v => v.SaveAndCloseButton)
                    .DisposeWith(cleanUp);
                
                // WPF closes a window opened with ShowDialog when its DialogResult is set. This
                // two-way binding therefore lets the view model close the dialog.
                this.Bind(ViewModel, viewModel => viewModel.DialogResult, view => view.DialogResult)
                    .DisposeWith(cleanUp);
            });
        }
    }
}
