/*
 * Displays the version and build values and wires five buttons to view-model commands: about, copy
 * version, license information, send feedback and diagnostics. The view model comes from
 * DataContext or from the ViewModel property. While the control is active, ViewModel is pushed
 * back into DataContext so the two agree, and every binding is disposed through d when the control
 * deactivates.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Evmeto.RunbookStudio.ViewModels.AppMenu;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.AppMenu
{
    /// <summary>
    /// Interaction logic for ProductInformationView.xaml
    /// </summary>
    public partial class ProductInformationView : UserControl, IViewFor<ProductInformationViewModel>
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel", typeof(ProductInformationViewModel), typeof(ProductInformationView));

        public ProductInformationView()
        {
            InitializeComponent();
            // Setting a DataContext that is not a ProductInformationViewModel clears ViewModel to
            // null instead of failing.
            DataContextChanged += (sender, e) => ViewModel = e.NewValue as ProductInformationViewModel;

            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));

                // These bindings are one-way: the Version and Build elements show the view model's
                // values, and nothing flows back.
                d(this.OneWayBind(ViewModel, vm => vm.Version, v => v.Version.Text));
                d(this.OneWayBind(ViewModel, vm => vm.Build, v => v.Build.Text));
                d(this.BindCommand(ViewModel, vm => vm.About, v => v.AboutButton));
                d(this.BindCommand(ViewModel, vm => vm.CopyVersionToClipboard, v => v.CopyVersionButton));
                d(this.BindCommand(ViewModel, vm => vm.LicenseInformation, v => v.LicenseInformationButton));
                d(this.BindCommand(ViewModel, vm => vm.SendFeedback, v => v.SendFeedbackButton));
                d(this.BindCommand(ViewModel, vm => vm.Diagnostics, v => v.DiagnosticsButton));
            });
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            // A value of any other type throws InvalidCastException here, while null passes
            // through and clears the view model.
            set { ViewModel = (ProductInformationViewModel)value; }
        }

        public ProductInformationViewModel ViewModel
        {
            get { return (ProductInformationViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }
    }
}
