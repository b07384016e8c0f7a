/*
 * While the view is active, it copies its view model into DataContext and keeps the view model's
 * RetryType and the selected item of RetryPropertyBox in step, and it disposes both bindings when
 * the view deactivates.
 */
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using Evmeto.RunbookStudio.Converters;
using Evmeto.RunbookStudio.ViewModels.Runbook;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    public partial class RetryDataDataSourceView : RetryDataDataSourceViewBase
    {
        public RetryDataDataSourceView()
        {
            this.InitializeComponent();

            this.WhenActivated(cleanUp =>
            {
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(cleanUp);

                // The binding runs both ways, so choosing an item in the box writes RetryType, and
                // a new RetryType value changes the selection.
                this.Bind(this.ViewModel, viewModel => viewModel.RetryType, view => view.RetryPropertyBox.SelectedItem)
                    .DisposeWith(cleanUp);
            });
        }
    }
}
