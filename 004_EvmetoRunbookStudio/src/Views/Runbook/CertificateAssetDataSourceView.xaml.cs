/*
 * Lets the user pick a certificate name from the view model's certificate list and shows
 * validation for that name. The view model arrives through DataContext. The activation block then
 * binds the item source, the validation display and the two-way name text. Because the control
 * derives from plain UserControl, it implements IViewFor itself and backs ViewModel with a
 * dependency property.
 */
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.ViewModels.Runbook;

using ReactiveUI;

using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    /// <summary>
    /// Interaction logic for CertificateAssetDataSourceView.xaml
    /// </summary>
    public partial class CertificateAssetDataSourceView : UserControl, IViewFor<CertificateAssetDataSourceViewModel>
    {
        public CertificateAssetDataSourceView()
        {
            InitializeComponent();

            //bind datacontext
            this.DataContextChanged += (sender, e) => ViewModel = e.NewValue as CertificateAssetDataSourceViewModel;

            this.WhenActivated(disposable =>
            {
                disposable(this.OneWayBind(ViewModel, vm => vm.Certificates, v => v.CertificateName.ItemsSource));

                // Surfaces validation results for the view model's CertificateName property on the
                // CertificateName control.
                disposable(this.BindValidation(ViewModel, v => v.CertificateName, nameof(CertificateAssetDataSourceViewModel.CertificateName)));

                disposable(this.Bind(ViewModel, vm => vm.CertificateName, v => v.CertificateName.Text));
            });
        }

        #region IViewFor Property

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // Passing an object of any other type throws InvalidCastException.
            set => ViewModel = (CertificateAssetDataSourceViewModel)value;
        }

        /// <summary>
        /// Storing the view model in a dependency property keeps it in the WPF property system, so
        /// it can be bound and styled like other control properties.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel), typeof(CertificateAssetDataSourceViewModel), typeof(CertificateAssetDataSourceView));

        public CertificateAssetDataSourceViewModel ViewModel
        {
            get => (CertificateAssetDataSourceViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }
        #endregion
    }
}
