/*
 * Displays one runbook parameter read-only: its name, which is medium weight when the parameter is
 * required, a Mandatory or Optional label, and its shortened type name. Delete and update buttons
 * are wired to the view model's commands.
 */
using System.Windows;
using ReactiveUI;
using Evmeto.RunbookStudio.ViewModels;
using Evmeto.RunbookStudio.ViewModels.Runbook;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    public partial class RunbookParameterView
    {
        public RunbookParameterView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));

                d(this.OneWayBind(ViewModel, vm => vm.Name, v => v.NameText.Text));
                d(this.OneWayBind(ViewModel, vm => vm.IsRequired, v => v.NameText.FontWeight,
                    x => x ? FontWeights.Medium : FontWeights.Normal));

                d(this.OneWayBind(ViewModel, vm => vm.IsRequired, v => v.IsRequiredText.Text,
                    x => x ? "Mandatory" : "Optional"));

                // Removes every "System." occurrence, so "System.String" shows as "String". A null
                // type name shows as empty text.
                d(this.OneWayBind(ViewModel, vm => vm.TypeName, v => v.TypeNameText.Text,
                    x => x?.Replace("System.", "") ?? ""));

                // The commands are set directly as each button's Command, so clicking runs the
                // view model's command.
                d(this.OneWayBind(ViewModel, vm => vm.Delete, v => v.DeleteButton.Command));
                d(this.OneWayBind(ViewModel, vm => vm.Update, v => v.UpdateButton.Command));
            });
        }
    }
}
