/*
 * Wraps a password field control and binds it to a secure connection field view model. Help text,
 * name, required flag and validation result flow one-way into the control, while the password is
 * bound two-way. The view model lives in a dependency property so WPF can set it through data
 * binding, and the untyped IViewFor property forwards to it.
 */
using ReactiveUI;
using System.Windows;
using System.Windows.Controls;
using Evmeto.RunbookStudio.ViewModels.Automation;
namespace Evmeto.RunbookStudio.Views.Automation
{
    public partial class SecureConnectionFieldView : UserControl, IViewFor<SecureConnectionFieldViewModel>
    {
        public static readonly DependencyProperty ViewModelProperty =
        DependencyProperty.Register("ViewModel", typeof(SecureConnectionFieldViewModel), typeof(SecureConnectionFieldView));

        public SecureConnectionFieldView()
        {
            InitializeComponent();
            // Each binding is passed to d so it is disposed when the control is deactivated.
            this.WhenActivated(d =>
            {
                d(this.OneWayBind(ViewModel, vm => vm.HelpText, v => v.Field.HelpText));
                d(this.OneWayBind(ViewModel, vm => vm.Name, v => v.Field.Label));
                d(this.OneWayBind(ViewModel, vm => vm.IsRequired, v => v.Field.IsRequired));
                d(this.OneWayBind(ViewModel, x => x.ValidationResult, v => v.Field.ValidationResult));
                d(this.Bind(ViewModel, x => x.Password, v => v.Field.Password));
            });
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            // A value of any other type throws InvalidCastException here; null passes the cast and
            // clears the view model.
            set { ViewModel = (SecureConnectionFieldViewModel)value; }
        }

        public SecureConnectionFieldViewModel ViewModel
        {
            get { return (SecureConnectionFieldViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }
    }
}
