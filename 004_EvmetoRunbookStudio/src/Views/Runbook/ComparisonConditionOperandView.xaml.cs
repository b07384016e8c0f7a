/*
 * Shows one operand of a comparison condition. The available data source types fill a combo box,
 * and the chosen type and the expander state are kept two-way in the view model. The view model's
 * data source editor is handed to a nested editor view. Each binding is disposed with the
 * activation scope.
 */
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using Evmeto.RunbookStudio.Shared;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    /// <summary>
    /// Interaction logic for ComparisonConditionOperandView.xaml
    /// </summary>
    public partial class ComparisonConditionOperandView
    {
        public ComparisonConditionOperandView()
        {
            InitializeComponent();

            // Every binding is added to cleanUp, so deactivation releases its subscriptions to the
            // view model.
            this.WhenActivated(cleanUp =>
            {
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(cleanUp);

                // The items are bound before the SelectedItem binding below, so the initial
                // selection can be matched among them.
                this.OneWayBind(ViewModel,
                        viewModel => viewModel.DataSourceTypes,
                        view => view.DataSourceBox.ItemsSource)
                    .DisposeWith(cleanUp);

                // The nested view gets its own view model through its ViewModel property rather
                // than by inheriting DataContext.
                this.OneWayBind(ViewModel,
                        viewModel => viewModel.DataSourceEditor,
                        view => view.DataSourceEditor.ViewModel)
                    .DisposeWith(cleanUp);

                this.Bind(ViewModel,
                        viewModel => viewModel.IsExpanded,
                        view => view.Expander.IsExpanded)
                    .DisposeWith(cleanUp);

                this.Bind(ViewModel,
                        viewModel => viewModel.DataSourceType,
                        view => view.DataSourceBox.SelectedItem)
                    .DisposeWith(cleanUp);
            });
        }
    }
}
