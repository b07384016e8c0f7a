/*
 * Root of the view-model hierarchy. It requires a message service and forwards dialogs, status
 * text and busy indicators to it. It turns failed FluentResults results into a single error
 * message. It also provides the dispose pattern, with a Dispose(bool) hook for subclasses.
 */
using EnsureThat;
using FluentResults;
using Evmeto.RunbookStudio.Services;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evmeto.RunbookStudio.ViewModels
{
    public abstract class ViewModelBase :
    ReactiveObject,
    IDisposable
    {
        public IMessageService MessageService { get; }

        protected ViewModelBase(IMessageService messageService)
        {
            // A null service throws here, so every helper below can call MessageService without
            // checking.
            ArgumentNullException.ThrowIfNull(messageService, nameof(messageService));

            MessageService = messageService;
        }

        protected IDisposable ShowBusyCursor() =>
            MessageService.ShowBusyCursor();

        protected IDisposable ShowBusyOverlay(string message) =>
            MessageService.ActivateBusyOverlay(message);

        protected void ShowError(IEnumerable<IError> errors)
        {
            // The messages are joined with line breaks: two errors "A" and "B" show as one dialog
            // with two lines, and an empty list shows an empty message.
            string message = string.Join(Environment.NewLine, errors.Select(e => e.Message));
            MessageService.ShowError(message);
        }

        protected void ShowError(Exception e)
        {
            ArgumentNullException.ThrowIfNull(e, nameof(e));
            MessageService.ShowError(e.Message);
        }

        protected void ShowError(string message) =>
            MessageService.ShowError(message);

        protected void ShowInfo(string message) =>
            MessageService.ShowInfo(message);

        protected void ShowStatusMessage(string message) =>
            MessageService.ShowStatusMessage(message);

        protected void ShowWarning(string message) =>
            MessageService.ShowWarning(message);

        protected System.Windows.MessageBoxResult ShowYesNoCancel(string message) =>
            MessageService.ShowYesNoCancel(message);

        protected System.Windows.MessageBoxResult ShowYesOrNo(string message) =>
            MessageService.ShowYesOrNo(message);

        /// <summary>
        /// On success this returns the value. On failure it shows the errors and returns default,
        /// which is null for reference types and 0 for int.
        /// </summary>
        protected TValue ShowErrorsIfAny<TValue>(Result<TValue> result)
        {
            if (result.IsSuccess)
            {
                return result.Value;
            }

            ShowError(result.Errors);
            return default;
        }

        protected void ShowErrorsIfAny(Result result)
        {
            // A successful result shows nothing.
            if (result.IsFailed)
            {
                ShowError(result.Errors);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            // no op
        }

        public void Dispose()
        {
            // Subclasses release their resources by overriding Dispose(bool), which this public
            // Dispose calls with true.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
