/*
 * Code-behind for a link designer panel. The view model is held in a dependency property that
 * follows DataContext. Each activation binds the view model's link type, error flag, label,
 * colour, comment and routing style to controls, and switches between the validation notices and
 * the empty text. Every binding is passed to the activation callback, so deactivation disposes all
 * of them.
 */
using System.Reactive.Disposables;
using System.Windows;
using ReactiveUI;
using System.Reactive.Linq;
using Evmeto.RunbookStudio.Shared.Models;
using Evmeto.RunbookStudio.ViewModels.Runbook;

namespace Evmeto.RunbookStudio.Views.Runbook;

public partial class ActivityLinkDesignerView : IViewFor<ActivityLinkDesignerViewModel>
{
    public ActivityLinkDesignerView()
    {
        InitializeComponent();

        // The as cast leaves ViewModel null when the new DataContext is of any other type.
        DataContextChanged += (s, e) => ViewModel = e.NewValue as ActivityLinkDesignerViewModel;

        this.WhenActivated(d =>
        {
            d(this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext));


            d(this.OneWayBind(ViewModel, vm => vm.IsExceptionHandlingSupported,
                v => v.ErrorLink.Visibility,
                x => x ? Visibility.Visible : Visibility.Collapsed));

            // Because of the Inverse hint, the notices list is visible only while the result is
            // not valid, which is the opposite of the empty text below.
            d(this.OneWayBind(ViewModel, vm => vm.ValidationResult.IsValid,
                v => v.NoticesList.Visibility,
                BooleanToVisibilityHint.Inverse, new BooleanToVisibilityTypeConverter()));

            d(this.OneWayBind(ViewModel, vm => vm.ValidationResult.IsValid,
                v => v.EmptyNoticesText.Visibility,
                BooleanToVisibilityHint.None, new BooleanToVisibilityTypeConverter()));

            d(this.OneWayBind(ViewModel, vm => vm.ValidationFailures,
                v => v.NoticesList.ItemsSource));

            // Checked means Sequence; unchecked and indeterminate (null) both map back to
            // Pipeline.
            d(this.Bind(ViewModel, vm => vm.LinkType,
                v => v.LinkTypeButton.IsChecked,
                linkType => linkType == LinkType.Sequence,
                isChecked => isChecked == true ? LinkType.Sequence : LinkType.Pipeline));

            d(this.Bind(ViewModel, vm => vm.IsErrorLink,
                v => v.ErrorLink.IsChecked));

            d(this.Bind(ViewModel, vm => vm.Label,
                v => v.Label.Text));

            d(this.Bind(ViewModel, vm => vm.StrokeColor,
                v => v.StrokeColor.SelectedColor));

            d(this.Bind(ViewModel, vm => vm.Comment,
                v => v.Description.Text));

            // Only Routed shows as checked; any other connection type displays as unchecked and is
            // written back as Streamline.
            d(this.Bind(ViewModel, vm => vm.ConnectionType,
                v => v.LinkStyleButton.IsChecked,
                cn => cn == Infragistics.Controls.Charts.DiagramConnectionType.Routed,
                isChecked => isChecked == true ? Infragistics.Controls.Charts.DiagramConnectionType.Routed : Infragistics.Controls.Charts.DiagramConnectionType.Streamline));
        });
    }

    object IViewFor.ViewModel
    {
        get => ViewModel;
        // A value of another type throws on the cast, while null passes through.
        set => ViewModel = (ActivityLinkDesignerViewModel) value;
    }

    public ActivityLinkDesignerViewModel ViewModel
    {
        get => (ActivityLinkDesignerViewModel) GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }

    /// <summary>
    /// It is registered without metadata, so the default is null until it is set.
    /// </summary>
    public static readonly DependencyProperty ViewModelProperty =
        DependencyProperty.Register(nameof(ViewModel), typeof(ActivityLinkDesignerViewModel), typeof(ActivityLinkDesignerView));
}
