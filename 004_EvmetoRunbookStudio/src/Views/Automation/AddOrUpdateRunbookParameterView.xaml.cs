/*
 * Defines the reactive window base and the dialog for adding or editing a runbook parameter. The
 * constructor fills the type list, then keeps ViewModel and DataContext in step from both sides.
 * On activation it sets the title from IsNew, binds the fields and DialogResult two-way, shows
 * name validation and hands SaveAndClose to OK.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using ReactiveUI;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using Evmeto.RunbookStudio.Extensions;

namespace Evmeto.RunbookStudio.Views.Automation
{
    /// <summary>
    /// Interaction logic for AddOrUpdateRunbookParameterView.xaml
    /// </summary>
    public abstract class AddOrUpdateRunbookParameterViewBase : ReactiveWindow<AddOrUpdateRunbookParameterViewModel>
    {
    }

    public partial class AddOrUpdateRunbookParameterView : AddOrUpdateRunbookParameterViewBase
    {
        public AddOrUpdateRunbookParameterView()
        {
            this.InitializeComponent();
            // The types the validator and the job-parameter editors handle.
            ParameterType.ItemsSource = new[] { typeof(string), typeof(int), typeof(bool), typeof(DateTime) };

            // Setting DataContext from outside sets ViewModel; the cast throws if the context is
            // some other type.
            DataContextChanged += (sender, e) => ViewModel = (AddOrUpdateRunbookParameterViewModel)e.NewValue;
            // An owner already set is kept; otherwise the app's main window becomes owner.
            this.Owner = this.Owner ?? Application.Current.MainWindow;

            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));

                d(this.OneWayBind(ViewModel, vm => vm.IsNew, v => v.Title, x => x ? "New Runbook Parameter" : "Runbook Parameter"));

                d(this.Bind(ViewModel, x => x.ParameterName, v => v.ParameterName.Text));
                d(this.Bind(ViewModel, x => x.Description, v => v.Description.Text));
                d(this.Bind(ViewModel, x => x.ParameterType, v => v.ParameterType.SelectedItem));
                d(this.Bind(ViewModel, x => x.IsRequired, v => v.IsRequired.IsChecked));
                d(this.Bind(ViewModel, x => x.IsDefaultValueUsed, v => v.IsDefaultValueUsed.IsChecked));
                // The text box writes back a plain string, whatever type is picked, and a null
                // value shows as empty text.
                d(this.Bind(ViewModel, x => x.DefaultValue, v => v.DefaultValueText.Text, x => x?.ToString(), x => x));

                d(this.Bind(ViewModel, x => x.DialogResult, v => v.DialogResult)); 

                d(this.BindValidation(ViewModel, vm => vm.ValidationResult, v => v.ParameterName.ValidationResult, "ParameterName"));

                d(this.OneWayBind(ViewModel, x => x.SaveAndClose, v => v.Ok.Command));
            });
        }
    }
}
