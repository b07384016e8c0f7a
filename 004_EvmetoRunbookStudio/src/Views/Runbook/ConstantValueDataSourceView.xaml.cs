/*
 * A WPF view that implements IViewFor itself instead of deriving from ReactiveUserControl. It
 * stores its view model in a dependency property and keeps that property and DataContext in step
 * in both directions.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;
using System.Windows;
using System.Windows.Controls;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    /// <summary>
    /// Interaction logic for ConstantValueDataSourceView.xaml
    /// </summary>
    public partial class ConstantValueDataSourceView : IViewFor<ConstantValueDataSourceViewModel>
    {
        public ConstantValueDataSourceView()
        {
            InitializeComponent();

            // The "as" cast sets ViewModel to null when the new DataContext is any other type.
            DataContextChanged += (sender, args) => ViewModel = args.NewValue as ConstantValueDataSourceViewModel;

            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
            });
        }

        /// <summary>
        /// The property is registered under the name "ViewModel", and the ViewModel accessors below
        /// read and write it.
        /// </summary>
        public static readonly DependencyProperty DataSourceViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel),
            typeof(ConstantValueDataSourceViewModel),
            typeof(ConstantValueDataSourceView));

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // A value of any other type throws on this cast, while null is allowed through.
            set => ViewModel = (ConstantValueDataSourceViewModel) value;
        }

        public ConstantValueDataSourceViewModel ViewModel
        {
            get => (ConstantValueDataSourceViewModel) GetValue(DataSourceViewModelProperty);
            set => SetValue(DataSourceViewModelProperty, value);
        }
    }
}
