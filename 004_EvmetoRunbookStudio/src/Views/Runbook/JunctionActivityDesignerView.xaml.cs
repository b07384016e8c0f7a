/*
 * A WPF user control that shows and edits a junction activity through ReactiveUI bindings. The
 * ViewModel dependency property and DataContext feed each other: a DataContext change sets
 * ViewModel, and while the control is active each ViewModel change is written back to DataContext.
 * Every binding is made on activation and passed to d, so all of them are disposed together when
 * the control deactivates.
 */
using System.Reactive.Disposables.Fluent;
using System.Windows;
using System.Windows.Controls;

using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.ViewModels.Runbook;

using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    /// <summary>
    /// Interaction logic for JunctionActivityDesignerView.xaml
    /// </summary>
    public partial class JunctionActivityDesignerView : UserControl, IViewFor<JunctionActivityDesignerViewModel>
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(JunctionActivityDesignerViewModel), typeof(JunctionActivityDesignerView));

        /// <summary>
        /// The cast throws InvalidCastException if code handling views through the non-generic
        /// interface assigns an object of another type.
        /// </summary>
        object? IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (JunctionActivityDesignerViewModel?)value;
        }

        public JunctionActivityDesignerViewModel? ViewModel
        {
            get => (JunctionActivityDesignerViewModel?)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);

        }

        public JunctionActivityDesignerView()
        {
            InitializeComponent();

            // Because of the as cast, a DataContext of any other type sets ViewModel to null
            // instead of throwing.
            DataContextChanged += (s, e) => ViewModel = e.NewValue as JunctionActivityDesignerViewModel;

            this.WhenActivated(d =>
            {
                // Keeps DataContext on the same object when ViewModel is set directly rather than
                // through DataContext.
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
                d(this.OneWayBind(ViewModel, vm => vm.Name, v => v.ActivityName.Text));
                d(this.Bind(ViewModel, vm => vm.Label, v => v.LabelBox.Text));
                d(this.OneWayBind(ViewModel, vm => vm.ValidationResult, v => v.LabelBox.ValidationResult));
                d(this.OneWayBind(ViewModel, vm => vm.ValidationFailures, v => v.NoticesList.ItemsSource));
                // With the Inverse hint, the notices list shows only when IsValid is false. The
                // next line shows the empty-notices text only when it is true, so for any IsValid
                // exactly one of the two is visible.
                d(this.OneWayBind(ViewModel, vm => vm.ValidationResult.IsValid, v => v.NoticesList.Visibility, BooleanToVisibilityHint.Inverse, new BooleanToVisibilityTypeConverter()));
                d(this.OneWayBind(ViewModel, vm => vm.ValidationResult.IsValid, v => v.EmptyNoticesText.Visibility, BooleanToVisibilityHint.None, new BooleanToVisibilityTypeConverter()));                
                d(this.Bind(ViewModel, vm => vm.StrokeColor, x => x.StrokeColor.SelectedColor));
                d(this.Bind(ViewModel, vm => vm.Description, v => v.Description.Text));

                // Bind failures
                d(this.BindValidation(ViewModel, v => v.LabelBox, nameof(ViewModel.Name)));
            });
        }
    }
}
