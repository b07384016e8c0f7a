/*
 * Binds an activity's properties panel to its view model: name, label, description, stroke colour,
 * checkpoint and exception-to-error toggles, and validation notices. The view model comes from
 * DataContext. All bindings are created when the view activates and disposed when it deactivates.
 */
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using Splat;

namespace Evmeto.RunbookStudio.Views.Runbook;

public partial class ActivityPropertiesView
{
    public ActivityPropertiesView()
    {
        InitializeComponent();
            
        // A DataContext of another type sets ViewModel to null rather than throwing.
        DataContextChanged += (_, e) => ViewModel = e.NewValue as ActivityPropertiesViewModel;

        this.WhenActivated(d =>
        {
            // Writes later ViewModel assignments back into DataContext, so both refer to the same
            // object.
            d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));

            // nameof is resolved at compile time to "Name", so this line never dereferences
            // ViewModel, which may still be null here.
            d(this.BindValidation(ViewModel, v => v.LabelBox, nameof(ViewModel.Name)));

            d(this.OneWayBind(ViewModel, vm => vm.Name, v => v.ActivityName.Text));
            d(this.OneWayBind(ViewModel, 
                vm => vm.IsExceptionHandlingSupported, 
                v => v.ExceptionsToErrorsButton.Visibility, 
                x => x ? Visibility.Visible : Visibility.Collapsed));

            d(this.Bind(ViewModel, vm => vm.Label, v => v.LabelBox.Text));
            d(this.OneWayBind(ViewModel, 
                vm => vm.IsCheckpointSupported, 
                v => v.IsCheckpointButton.Visibility, 
                x => x ? Visibility.Visible : Visibility.Collapsed));

            d(this.OneWayBind(ViewModel, vm => vm.ValidationFailures, v => v.NoticesList.ItemsSource));
            // The Inverse hint shows the notices list only when validation fails. The next line
            // shows the empty-notices text only when validation passes.
            d(this.OneWayBind(ViewModel, vm => vm.ValidationResult.IsValid, v => v.NoticesList.Visibility, BooleanToVisibilityHint.Inverse, new BooleanToVisibilityTypeConverter()));
            d(this.OneWayBind(ViewModel, vm => vm.ValidationResult.IsValid, v => v.EmptyNoticesText.Visibility, BooleanToVisibilityHint.None, new BooleanToVisibilityTypeConverter()));

            d(this.Bind(ViewModel, vm => vm.ExceptionsToErrors, v => v.ExceptionsToErrorsButton.IsChecked));
            d(this.Bind(ViewModel, vm => vm.IsCheckpoint, v => v.IsCheckpointButton.IsChecked));

            d(this.Bind(ViewModel, vm => vm.StrokeColor, v => v.ColorBox.SelectedColor));

            d(this.Bind(ViewModel, vm => vm.Description, v => v.DescriptionBox.Text));
        });
    }
}
