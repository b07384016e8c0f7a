/*
 * Hosts one connection field: the control exposes a ConnectionFieldViewModel through a dependency
 * property and, while active, copies its label, help text, required flag, validation result and
 * choice list onto the inner Field control, keeping Value in step with the field's text.
 */
using System.Windows;
using System.Windows.Controls;
using Evmeto.RunbookStudio.ViewModels.Automation;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Automation;

/// <summary>
/// Interaction logic for ConnectionFieldView.xaml
/// </summary>
public partial class ConnectionFieldView : UserControl, IViewFor<ConnectionFieldViewModel>
{
    public ConnectionFieldView()
    {
        InitializeComponent();

        // Each binding is handed to d so it is disposed on deactivation, leaving no subscription
        // to an earlier view model.
        this.WhenActivated(d => 
        {
            d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
            d(this.OneWayBind(ViewModel, vm => vm.HelpText, v => v.Field.HelpText));
            d(this.OneWayBind(ViewModel, vm => vm.Name, v => v.Field.Label));
            d(this.OneWayBind(ViewModel, vm => vm.IsRequired, v => v.Field.IsRequired));
            d(this.OneWayBind(ViewModel, vm => vm.ValidationResult, v => v.Field.ValidationResult));
            d(this.OneWayBind(ViewModel, vm => vm.Values, v => v.Field.ItemsSource));
            // Value is the only two-way binding: the field writes its text back.
            d(this.Bind(ViewModel, vm => vm.Value, v => v.Field.Text));
        });
    }

    /// <summary>
    /// A value that is not a ConnectionFieldViewModel makes this cast throw.
    /// </summary>
    object IViewFor.ViewModel { get => ViewModel; set => ViewModel = (ConnectionFieldViewModel)value; }

    public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
        "ViewModel", typeof(ConnectionFieldViewModel), typeof(ConnectionFieldView));

    public ConnectionFieldViewModel ViewModel
    {
        get { return (ConnectionFieldViewModel)GetValue(ViewModelProperty); }
        set { SetValue(ViewModelProperty, value); }
    }
}
