/*
 * Shows one runbook output type as a label that becomes an editable text field while its view
 * model is selected, with a delete button wired to the view model's command.
 */
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using Evmeto.RunbookStudio.ViewModels.Runbook;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    public partial class RunbookOutputTypeView
    {
        public RunbookOutputTypeView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));

                d(this.Bind(ViewModel, vm => vm.TypeName, v => v.TypeNameTextBlock.Text));
                // Label and field share the same type name, so text typed into the field also
                // appears in the label.
                d(this.Bind(ViewModel, vm => vm.TypeName, v => v.TypeNameField.Text));
                d(this.BindCommand(ViewModel, vm => vm.Delete, v => v.DeleteButton));

                // The two visibility conversions are opposites, so exactly one of label and field
                // is visible at any time.
                d(this.OneWayBind(ViewModel, vm => vm.IsSelected,
                    v => v.TypeNameTextBlock.Visibility, x => x ? Visibility.Collapsed : Visibility.Visible));
                d(this.OneWayBind(ViewModel, vm => vm.IsSelected,
                    v => v.TypeNameField.Visibility, x => x ? Visibility.Visible : Visibility.Collapsed));
            });
        }
    }
}
