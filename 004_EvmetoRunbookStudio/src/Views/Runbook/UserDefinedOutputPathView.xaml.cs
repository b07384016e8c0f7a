/*
 * User control for editing a user-defined output path. Its text box stays two-way bound to the
 * view model's OutputPath, and the ViewModel dependency property and the DataContext are kept in
 * step in both directions.
 */
using System.Windows;
using System.Windows.Controls;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Runbook;

/// <summary>
/// Interaction logic for UserDefinedOutputPathView.xaml
/// </summary>
public partial class UserDefinedOutputPathView
    : UserControl, IViewFor<UserDefinedOutputPathViewModel>
{
    public static readonly DependencyProperty ViewModelProperty =
        DependencyProperty.Register(nameof(ViewModel), typeof(UserDefinedOutputPathViewModel), typeof(UserDefinedOutputPathView));

    public UserDefinedOutputPathView()
    {
        InitializeComponent();

        // The direct cast means the DataContext must be a UserDefinedOutputPathViewModel or null.
        // The BindTo below causes no endless loop, because assigning an equal value raises no
        // change event.
        DataContextChanged += (_, e) => ViewModel = (UserDefinedOutputPathViewModel)e.NewValue;

        this.WhenActivated(d =>
        {
            d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
            d(this.Bind(ViewModel, vm => vm!.OutputPath, v => v.OutputPath.Text));
        });
    }

    object? IViewFor.ViewModel
    {
        get => ViewModel;
        set => ViewModel = (UserDefinedOutputPathViewModel?)value;
    }

    public UserDefinedOutputPathViewModel? ViewModel
    {
        get => (UserDefinedOutputPathViewModel)this.GetValue(ViewModelProperty);
        set => this.SetValue(ViewModelProperty, value);
    }
}
