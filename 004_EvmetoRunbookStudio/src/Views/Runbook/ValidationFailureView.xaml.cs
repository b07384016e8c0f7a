/*
 * User control that shows one validation failure as its message text next to an icon chosen from
 * its FluentValidation severity. The ViewModel property follows the DataContext. While the control
 * is active, it copies ViewModel back into DataContext and binds the message directly and the icon
 * through SeverityToImage.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using FluentValidation;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Runbook;

public partial class ValidationFailureView
    : UserControl, IViewFor<ValidationFailureViewModel>
{
    /// <summary>
    /// The three icons are static, so they are loaded once and shared by every instance of the
    /// control.
    /// </summary>
    private static readonly BitmapImage ErrorImage = new(new Uri(@"/Images/MessageBox_Error_32x32.png", UriKind.Relative));
    private static readonly BitmapImage WarningImage = new (new Uri(@"/Images/MessageBox_Warning_32x32.png", UriKind.Relative));
    private static readonly BitmapImage InfoImage = new (new Uri(@"/Images/MessageBox_Info_32x32.png", UriKind.Relative));

    public static readonly DependencyProperty ViewModelProperty =
        DependencyProperty.Register(nameof(ViewModel), typeof(ValidationFailureViewModel), typeof(ValidationFailureView));

    public ValidationFailureView()
    {
        InitializeComponent();

        // Because this uses "as", a DataContext of any other type leaves ViewModel null instead of
        // throwing.
        DataContextChanged += (_, e) => ViewModel = e.NewValue as ValidationFailureViewModel;

        this.WhenActivated(d =>
        {
            d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
            d(this.OneWayBind(ViewModel, vm => vm!.ErrorMessage, v => v.ErrorMessageText.Text));
            d(this.OneWayBind(ViewModel!, vm => vm.Severity, v => v.SeverityImage.Source, SeverityToImage));
        });
    }

    object? IViewFor.ViewModel
    {
        get => ViewModel;
        set => ViewModel = (ValidationFailureViewModel?)value;
    }

    public ValidationFailureViewModel? ViewModel
    {
        get => (ValidationFailureViewModel?)this.GetValue(ViewModelProperty);
        set => this.SetValue(ViewModelProperty, value);
    }

    /// <summary>
    /// Maps a severity to its icon; for example, Severity.Warning returns WarningImage, and any
    /// other value returns null, which leaves the image empty.
    /// </summary>
    private static BitmapImage? SeverityToImage(Severity severity)
    {
        return severity switch
        {
            Severity.Error => ErrorImage,
            Severity.Warning => WarningImage,
            Severity.Info => InfoImage,
            _ => null,
        };
    }
}
