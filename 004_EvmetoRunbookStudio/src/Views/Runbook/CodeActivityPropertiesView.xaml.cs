/*
 * Shows and edits a code activity's properties. The label, description, output type name, stroke
 * color, checkpoint flag and exception flag are bound two-way to the view model. The name, the
 * validation failures and the support flags drive read-only text and visibility. All bindings are
 * created on activation and disposed on deactivation.
 */
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    /// <summary>
    /// Interaction logic for CodeActivityPropertiesView
    /// </summary>
    public partial class CodeActivityPropertiesView : ReactiveUserControl<CodeActivityPropertiesViewModel>
    {
        public CodeActivityPropertiesView()
        {
            InitializeComponent();

            // A DataContext of any other type gives "as" a null, which clears ViewModel rather
            // than throwing.
            DataContextChanged += (sender, e) => ViewModel = e.NewValue as CodeActivityPropertiesViewModel;

            this.WhenActivated(d =>
            {
                // Pushes ViewModel back into DataContext, so setting either one keeps the XAML
                // bindings and the ReactiveUI bindings on the same object.
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
                
                // validation bindings
                d(this.BindValidation(ViewModel, v => v.LabelBox, nameof(ViewModel.Name)));

                // property bindings
                d(this.OneWayBind(ViewModel, vm => vm.Name, v => v.ActivityName.Text));

                // A false flag collapses the button rather than hiding it, so it takes no layout
                // space.
                d(this.OneWayBind(ViewModel, vm => vm.IsExceptionHandlingSupported, v => v.ExceptionsToErrorsButton.Visibility, x => x ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed));
                d(this.Bind(ViewModel, vm => vm.Label, v => v.LabelBox.Text));
                d(this.OneWayBind(ViewModel, vm => vm.IsCheckpointSupported, v => v.IsCheckpointButton.Visibility, x => x ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed));

                d(this.OneWayBind(ViewModel, vm => vm.ValidationFailures, v => v.NoticesList.ItemsSource));
                // The two visibility bindings use opposite hints, so exactly one of the notices
                // list and the empty text shows: the list when the validation result is invalid,
                // the text when it is valid.
                d(this.OneWayBind(ViewModel, vm => vm.ValidationResult.IsValid, v => v.NoticesList.Visibility, vmToViewConverterOverride: new BooleanToVisibilityTypeConverter(), conversionHint: BooleanToVisibilityHint.Inverse));
                d(this.OneWayBind(ViewModel, vm => vm.ValidationResult.IsValid, v => v.EmptyNoticesText.Visibility, vmToViewConverterOverride: new BooleanToVisibilityTypeConverter(), conversionHint: BooleanToVisibilityHint.None));

                d(this.Bind(ViewModel, vm => vm.ExceptionsToErrors, v => v.ExceptionsToErrorsButton.IsChecked));
                d(this.Bind(ViewModel, vm => vm.IsCheckpoint, v => v.IsCheckpointButton.IsChecked));
                d(this.Bind(ViewModel, vm => vm.StrokeColor, x => x.ColorBox.SelectedColor));
                d(this.Bind(ViewModel, vm => vm.Description, v => v.DescriptionBox.Text));
                d(this.Bind(ViewModel, vm => vm.OutputTypeName, v => v.OutputTypeNameBox.Text));
            });
        }
    }
}
