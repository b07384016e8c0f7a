/*
 * Gives view models one place for modal message boxes, a self-clearing status line, a busy cursor
 * and busy overlay, shell pane switching, and clipboard, browser and mail launching. Each message
 * box is a MessageBoxViewModel that the ReactiveUI view locator turns into a Window, owned by the
 * active window and shown modally. Any dialog result other than true becomes
 * MessageBoxResult.None, which the confirm helpers turn into a non-destructive answer. Pane and
 * task-screen calls fetch IShellViewModel from the Splat resolver on every call. Exceptions and
 * FluentResults errors all end in the same error box.
 */
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Input;
using Evmeto.RunbookStudio.Helpers;
using EnsureThat;
using Evmeto.RunbookStudio.Common.Extensions;
using Evmeto.RunbookStudio.Shared.Exceptions;
using Evmeto.RunbookStudio.ViewModels;
using Evmeto.RunbookStudio.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ReactiveUI;
using Splat;
using FluentResults;

namespace Evmeto.RunbookStudio.Services
{
    public class MessageService : ReactiveObject, IMessageService
    {
        /// <summary>
        /// Queried on every call rather than cached, so a shell registered after this service is
        /// built is still found.
        /// </summary>
        private readonly IReadonlyDependencyResolver _serviceProvider;
        /// <summary>
        /// Starts empty, so the first value WhenAnyValue emits on subscribe is filtered out and
        /// starts no clear timer.
        /// </summary>
        private string _statusMessage = string.Empty;

        /// <summary>
        /// WhenAnyValue emits each change to StatusMessage. Delay then fires on a timer thread, so
        /// ObserveOn moves the clearing assignment back to the UI scheduler before bound views are
        /// notified.
        /// </summary>
        public MessageService(IReadonlyDependencyResolver serviceProvider)
        {
            ArgumentNullException.ThrowIfNull(serviceProvider);
            this._serviceProvider = serviceProvider;

            // remove status message after x seconds
            this.WhenAnyValue(x => x.StatusMessage)
               .WhereNotNullOrEmpty()
               .Delay(TimeSpan.FromSeconds(10))
               .ObserveOn(RxSchedulers.MainThreadScheduler)
               .Subscribe(_ => { StatusMessage = string.Empty; });
        }

        /// <summary>
        /// RaiseAndSetIfChanged raises nothing when the value is unchanged, so setting the same
        /// text again does not start another ten-second clear.
        /// </summary>
        public string StatusMessage { get => this._statusMessage; set => this.RaiseAndSetIfChanged(ref this._statusMessage, value); }

        /// <summary>
        /// The task may already be running before the cursor changes. The using block restores the
        /// cursor whether the await completes or throws.
        /// </summary>
        public async Task<TResult> ShowBusyCursor<TResult>(Task<TResult> task)
        {
            using (ShowBusyCursor())
            {
                return await task;
            }
        }

        /// <summary>
        /// Unlike the Task overload, the delegate is invoked after the wait cursor is set, so its
        /// synchronous part also runs under the busy cursor.
        /// </summary>
        public async Task<TResult> ShowBusyCursor<TResult>(Func<Task<TResult>> func)
        {
            using (ShowBusyCursor())
            {
                return await func.Invoke();
            }
        }

        /// <summary>
        /// Sets the application-wide WPF cursor override. The returned disposable sets it back to
        /// null.
        /// </summary>
        public IDisposable ShowBusyCursor()
        {
            Mouse.OverrideCursor = Cursors.Wait;

            var result = Disposable.Create(() => Mouse.OverrideCursor = null);

            // With a synchronization context, ContextDisposable runs the reset on that context, so
            // disposing from a thread-pool continuation still touches Mouse from the thread that
            // set it.
            if (SynchronizationContext.Current is SynchronizationContext syncContext)
            {
                return new ContextDisposable(syncContext, result);
            }
            else
            {
                return result;
            }
        }

        public void CopyTextToClipboard(string text)
        {
            // Only null is rejected; an empty string is passed to the clipboard as is.
            EnsureThat.Ensure.String.IsNotNull(text, nameof(text));

            System.Windows.Clipboard.SetText(text);
        }

        public void ActivateMergeConflictsPane()
        {
            // The null-conditional call makes this and the other pane methods do nothing when no
            // shell view model is registered.
            var shellViewModel = _serviceProvider.GetService<IShellViewModel>();
            shellViewModel?.ActivateMergeConflictPane();
        }

        public void ActivateFileChangesViewPane()
        {
            var shellViewModel = _serviceProvider.GetService<IShellViewModel>();
            shellViewModel?.ActivateFileChangesPane();
        }

        public void ActivateActiveRepositoryPane()
        {
            var shellViewModel = _serviceProvider.GetService<IShellViewModel>();
            shellViewModel?.ActivateActiveRepositoryPane();
        }

        public IBusyStatus ActivateBusyOverlay(string statusMessage)
        {
            // Unlike the pane methods, this throws when the shell is missing, because the caller
            // needs an IBusyStatus back; a null message becomes empty.
            var shellViewModel = _serviceProvider.GetService<IShellViewModel>() ?? throw new InvalidOperationException("Shell view model is not available.");
            return new BusyOverlay(shellViewModel, statusMessage ?? string.Empty);
        }

        public void ActivateTaskScreen(IRunbookStudioScreen designer)
        {
            var shellViewModel = _serviceProvider.GetService<IShellViewModel>();
            shellViewModel?.ActivateTaskScreen(designer);
        }

        public void RefreshTaskScreen()
        {
            var shellViewModel = _serviceProvider.GetService<IShellViewModel>();
            shellViewModel?.RefreshTaskScreen();
        }

        public void SendEmail(string address, string subject, string body)
        {
            // Only Uri can properly encode the subject, but is reluctant to construct the correct URL for a 'mailto'.
            var mailto = $"mailto:{address}?Subject={subject}&Body={body}";
            // Only line breaks and spaces are escaped, e.g. subject "Run failed" with body
            // "a\r\nb" gives "...Subject=Run%20failed&Body=a%0D%0Ab".
            var encoded = mailto.Replace(Environment.NewLine, "%0D%0A");
            encoded = encoded.Replace(" ", "%20");

            // UseShellExecute hands the mailto URL to the operating system's registered mail
            // handler.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(encoded) { UseShellExecute = true });
        }

        public void ShowBrowser(Uri uri)
        {
            Ensure.Any.IsNotNull(uri, nameof(uri));

            // AbsoluteUri goes through the shell, so the default browser opens it.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
        }

        public void ShowError(Exception exception)
        {
            Ensure.Any.IsNotNull(exception, nameof(exception));

            // Project exceptions go through HandleError, which shows the exception message in the
            // same error box.
            if(exception is RunbookStudioException ex)
            {
                HandleError(ex);
                return;
            }

            ShowError(exception.Message);
        }

        public void ShowError(string message)
        {
            ShowMessageBox(message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public void ShowInfo(string message)
        {
            ShowMessageBox(message, "Info", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public void ShowStatusMessage(string message)
        {
            StatusMessage = message;
        }

        public void ShowWarning(string message)
        {
            ShowMessageBox(message, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        public MessageBoxResult ShowYesNoCancel(string message)
        {
            // None comes from a dialog that was not confirmed or could not be shown.
            var result = ShowMessageBox(message, "Confirm", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);

            // it should be impossible for a user to close the dialog, but anyway - this allows folk to act on cancel
            if (result == MessageBoxResult.None)
            {
                // Cancel is returned in that case, so callers take the do-nothing branch.
                return MessageBoxResult.Cancel;
            }

            return result;
        }

        public MessageBoxResult ShowYesOrNo(string message)
        {
            var result = ShowMessageBox(message, "Confirm", MessageBoxButton.YesNo, MessageBoxImage.Question);

            // it should be impossible for a user to close the dialog, but anyway - this allows folk to act on cancel
            if (result == MessageBoxResult.None)
            {
                // Here the safe fallback is No, since this dialog has no Cancel button.
                return MessageBoxResult.No;
            }

            return result;
        }

        public void HandleError(Shared.Exceptions.RunbookStudioException exception)
        {
            Ensure.Any.IsNotNull(exception, nameof(exception));

            ShowError(exception.Message);
        }

        /// <summary>
        /// Picks the owner for modal dialogs. GetActiveWindow returns IntPtr.Zero when none of this
        /// thread's windows is active, and then MainWindow is used.
        /// </summary>
        private static Window? GetOwnerWindow()
        {
            var activeWindow = SafeNativeMethods.GetActiveWindow();

            if (activeWindow == IntPtr.Zero)
            {
                return Application.Current.MainWindow;
            }

            // Matches WPF windows to the native handle through WindowInteropHelper. When no window
            // matches, MainWindow is used.
            return Application.Current.Windows.OfType<Window>().SingleOrDefault(window => new System.Windows.Interop.WindowInteropHelper(window).Handle == activeWindow) ?? Application.Current.MainWindow;
        }

        private static Window ResolveView(object viewModel)
        {
            // The located view gets its ViewModel assigned before use.
            var view = ViewLocator.Current.ResolveView(viewModel);
            if (view is not null)
            {
                view.ViewModel = viewModel;
            }

            // A null view or one that is not a Window throws InvalidOperationException, which
            // ShowDialog catches.
            return view as Window ?? throw new InvalidOperationException("The view is not a window.");
        }

        /// <summary>
        /// Returns the Window.ShowDialog result, or null if the view cannot be resolved or shown.
        /// In that case a plain message box reports the failure instead.
        /// </summary>
        private bool? ShowDialog(IDialogViewModel viewModel)
        {
            EnsureArg.IsNotNull(viewModel, nameof(viewModel));

            try
            {
                var view = ResolveView(viewModel);
                view.Owner = GetOwnerWindow();

                return view.ShowDialog();
            }
            catch (InvalidOperationException exception)
            {
                // The plain WPF box, because ShowError would come back here.
                MessageBox.Show(exception.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return null;
            }
        }

        private MessageBoxResult ShowMessageBox(string message, string caption, MessageBoxButton buttons, MessageBoxImage image)
        {
            // when the busy cursor has been disposed it can take a moment for focus to be restored;
            // ensure the cursor is correct now.
            Mouse.OverrideCursor = null;

            var viewModel = new MessageBoxViewModel(message, caption, buttons, image);
            var dialogResult = ShowDialog(viewModel);

            // Only an explicit true counts; false or null maps to None.
            if (dialogResult != true)
            {
                return MessageBoxResult.None;
            }

            // The chosen button is read from the view model's Result, not from the window's bool
            // result.
            return viewModel.Result;
        }

        public void ShowError(IEnumerable<IError> errors)
        {
            // One line per error. An empty error list still opens an error box with an empty
            // message.
            var message = string.Join(Environment.NewLine, errors.Select(e => e.Message));
            ShowError(message);
        }

        /// <summary>
        /// Successful results show nothing.
        /// </summary>
        public void ShowErrorsIfAny(FluentResults.Result result)
        {
            if (result.IsFailed)
            {
                ShowError(result.Errors);
            }
        }

        /// <summary>
        /// Same as the non-generic overload; the result's value is ignored.
        /// </summary>
        public void ShowErrorsIfAny<T>(Result<T> result)
        {
            if (result.IsFailed)
            {
                ShowError(result.Errors);
            }
        }
    }
}
