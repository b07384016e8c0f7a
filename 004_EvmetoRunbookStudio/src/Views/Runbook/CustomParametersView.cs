/*
 * Shows and edits the additional parameters text of a CustomParametersViewModel inside a user
 * control. The view model is a dependency property so XAML can bind it, and it is also taken from
 * DataContext, so the two stay in step in both directions.
 */
using System.Windows;
using System.Windows.Controls;

using Evmeto.RunbookStudio.ViewModels.Runbook;

using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Runbook;

/// <summary>
/// Interaction logic for CustomParametersView.xaml
/// </summary>
public partial class CustomParametersView : UserControl, IViewFor<CustomParametersViewModel>
{
    public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel", typeof(CustomParametersViewModel), typeof(CustomParametersView));

    object IViewFor.ViewModel
    {
        get
        {
            return ViewModel;
        }
        set
        {
            ViewModel = (CustomParametersViewModel)value;
        }
    }

    public CustomParametersViewModel ViewModel
    {
        get
        {
            return (CustomParametersViewModel)GetValue(ViewModelProperty);
        }
        set
        {
            SetValue(ViewModelProperty, value);
        }
    }

    public CustomParametersView()
    {
        InitializeComponent();

        // A DataContext that is not a CustomParametersViewModel sets ViewModel to null instead of
        // throwing.
        this.DataContextChanged += (s, e) => this.ViewModel = e.NewValue as CustomParametersViewModel;

        this.WhenActivated(d =>
        {
            d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
            // Two-way, so typing updates AdditionalParameters and later changes to it refresh the
            // box.
            d(this.Bind(ViewModel, vm => vm.AdditionalParameters, v => v.AdditionalParameters.Text));
        });
    }
}
