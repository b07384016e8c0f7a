/*
 * Provides the options view for Azure settings. While the view is active, it keeps the view
 * model's RefreshInterval in two-way sync with RefreshIntervalBox. ViewModel is stored in a
 * dependency property so it can be set through WPF binding.
 */
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using Evmeto.RunbookStudio.ViewModels.AppMenu;

namespace Evmeto.RunbookStudio.Views.AppMenu
{
    /// <summary>
    /// Interaction logic for AzureOptionsView.xaml
    /// </summary>
    public partial class AzureOptionsView : UserControl, IViewFor<AzureOptionsViewModel>
    {
        /// <summary>
        /// Registered with no default value or change callback, so ViewModel stays null until it is
        /// assigned.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(AzureOptionsViewModel), typeof(AzureOptionsView));

        public AzureOptionsView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                // Bind is two-way, and d disposes it when the view deactivates.
                d(this.Bind(ViewModel, vm => vm.RefreshInterval, v => v.RefreshIntervalBox.Value));
            });
        }

        object IViewFor.ViewModel
        {
            get => this.ViewModel;
            // Assigning a non-null object of another type throws an InvalidCastException.
            set => this.ViewModel = (AzureOptionsViewModel)value;
        }

        public AzureOptionsViewModel ViewModel
        {
            get => (AzureOptionsViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }
    }
}
