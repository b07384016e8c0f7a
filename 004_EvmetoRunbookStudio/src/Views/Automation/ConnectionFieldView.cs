using System.Windows;
using System.Windows.Controls;
using Evmeto.RunbookStudio.ViewModels.Automation;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Automation;

/// <summary>
/// Interaction logic for ConnectionFieldView.xaml
/// </summary>
public partial class ConnectionFieldView : UserControl, IViewFor<ConnectionFieldViewModel>
{
    public ConnectionFieldView()
    {
        InitializeComponent();

        this.WhenActivated(d => 
        {
            // Pushing the view model into DataContext lets plain XAML bindings resolve against it;
            // the subscription is disposed on deactivation so a detached view stops tracking it.
            d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
        });
    }

    /// <summary>
    /// The non-generic setter casts directly, so assigning any other type throws
    /// InvalidCastException rather than being ignored.
    /// </summary>
    object IViewFor.ViewModel { get => ViewModel; set => ViewModel = (ConnectionFieldViewModel)value; }

    public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
        "ViewModel", typeof(ConnectionFieldViewModel), typeof(ConnectionFieldView));

    public ConnectionFieldViewModel ViewModel
    {
        get { return (ConnectionFieldViewModel)GetValue(ViewModelProperty); }
        set { SetValue(ViewModelProperty, value); }
    }
}
