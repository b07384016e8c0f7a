/*
 * View model for a message box dialog. The constructor turns the MessageBoxButton choice into the
 * default button text, the default result and visibility flags for the Cancel, No and close
 * buttons. It also maps the image to a relative icon URI. Default, No and Cancel each record a
 * MessageBoxResult and set DialogResult. Default and No set it to true and Cancel sets it to
 * false. Result stays None until one of them runs.
 */
using System.Windows;
using EnsureThat;
using Evmeto.RunbookStudio.Services;
using ReactiveUI;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Reactive.Concurrency;
using System.IO;

namespace Evmeto.RunbookStudio.ViewModels;

public sealed class MessageBoxViewModel : ReactiveObject, IDialogViewModel
{
    private bool? _dialogResult;

    public MessageBoxViewModel(string message, string caption, MessageBoxButton button, MessageBoxImage image)
    {
        // Message and caption must be non-empty, or construction throws.
        Message = Ensure.String.IsNotNullOrEmpty(message, nameof(message));
        Caption = Ensure.String.IsNotNullOrEmpty(caption, nameof(caption));
        Result = MessageBoxResult.None;

        // The switch overwrites this for all four known button values. Any other value keeps this
        // text, and DefaultResult stays at MessageBoxResult.None.
        DefaultButtonText = button == MessageBoxButton.YesNo ? "Yes" : "OK";
        switch(button)
        {
            case MessageBoxButton.OK:
                DefaultButtonText = "OK";
                DefaultResult = MessageBoxResult.OK;
                ShowCancelInTitleBar = true;
                ShowCancelButton = false;
                ShowNoButton = false;
                HideCloseButton = false;

                break;
            case MessageBoxButton.OKCancel:
                DefaultButtonText = "OK";
                DefaultResult = MessageBoxResult.OK;
                ShowCancelInTitleBar = true;
                ShowCancelButton = true;
                ShowNoButton = false;
                HideCloseButton = false;

                break;
            // Yes/No offers no Cancel button, no Cancel in the title bar and hides the close
            // button. Only Yes or No can set a result here.
            case MessageBoxButton.YesNo:
                DefaultButtonText = "Yes";
                DefaultResult = MessageBoxResult.Yes;
                ShowCancelInTitleBar = false;
                ShowCancelButton = false;
                ShowNoButton = true;
                HideCloseButton = true;

                break;
            case MessageBoxButton.YesNoCancel:
                DefaultButtonText = "Yes";
                DefaultResult = MessageBoxResult.Yes;
                ShowCancelInTitleBar = true;
                ShowCancelButton = true;
                ShowNoButton = true;
                HideCloseButton = false;

                break;
        }

        // The path from GetUriPath is wrapped as a relative URI.
        IconUri = new Uri(GetUriPath(image), UriKind.Relative);

        Default = ReactiveCommand.Create(() =>
                                         {
                                             Result = DefaultResult;
                                             DialogResult = true;
                                         });

        No = ReactiveCommand.Create(() =>
                                    {
                                        Result = MessageBoxResult.No;
                                        DialogResult = true;
                                    });

        // Cancel is the only command that sets DialogResult to false. The caller can tell a cancel
        // apart from Yes, No or OK through DialogResult as well as through Result.
        Cancel = ReactiveCommand.Create(() =>
                                        {
                                            Result = MessageBoxResult.Cancel;
                                            DialogResult = false;
                                        });
    }

    /// <summary>
    /// Nothing is held that needs releasing.
    /// </summary>
    public void Dispose()
    { }

    /// <summary>
    /// Unlisted images fall back to the information icon. For example, MessageBoxImage.None gives
    /// the information image path.
    /// </summary>
    private static string GetUriPath(MessageBoxImage image)
    {
        return image switch
        {
            MessageBoxImage.Error or MessageBoxImage.Stop => "/Images/MessageBox_Error_32x32.png",
            MessageBoxImage.Information or MessageBoxImage.Asterisk => "/Images/MessageBox_Information_32x32.png",
            MessageBoxImage.Question => "/Images/MessageBox_Question_32x32.png",
            MessageBoxImage.Warning or MessageBoxImage.Exclamation => "/Images/MessageBox_Warning_32x32.png",
            _ => "/Images/MessageBox_Information_32x32.png",
        };
    }

    public ReactiveCommand<Unit, Unit> Cancel { get; }

    public string Caption { get; }

    public ReactiveCommand<Unit, Unit> Default { get; }

    public string DefaultButtonText { get; }

    public MessageBoxResult DefaultResult { get; }

    public bool? DialogResult
    {
        get => _dialogResult;
        set => this.RaiseAndSetIfChanged(ref _dialogResult, value);
    }

    public bool HideCloseButton { get; }

    public Uri IconUri { get; }

    public string Message { get; }

    public ReactiveCommand<Unit, Unit> No { get; }

    /// <summary>
    /// Only the three commands change Result after construction.
    /// </summary>
    public MessageBoxResult Result { get; private set; }

    public bool ShowCancelButton { get; }

    public bool ShowCancelInTitleBar { get; }

    public bool ShowNoButton { get; }
}
