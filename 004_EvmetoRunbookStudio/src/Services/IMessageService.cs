/*
 * Declares the user-facing messaging layer: a status message, message boxes, error display from
 * exceptions and FluentResults, busy indicators, activation of panes and task screens, and
 * clipboard, email and browser actions.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using FluentResults;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.ViewModels;

namespace Evmeto.RunbookStudio.Services
{
    public interface IMessageService
    {
        string StatusMessage { get; }

        void ActivateActiveRepositoryPane();

        /// <summary>
        /// Returns an IBusyStatus for the overlay started with the given status message.
        /// </summary>
        IBusyStatus ActivateBusyOverlay(string statusMessage);

        void ActivateFileChangesViewPane();

        void ActivateMergeConflictsPane();
        void ActivateTaskScreen(IRunbookStudioScreen designer);

        void CopyTextToClipboard(string text);
        void SendEmail(string address, string subject, string body);
        void ShowBrowser(Uri uri);

        /// <summary>
        /// Returns an IDisposable, so callers can hold the busy cursor for the length of a using
        /// block.
        /// </summary>
        IDisposable ShowBusyCursor();
        /// <summary>
        /// Generic overloads take either a task or a function that produces one, and return a task
        /// with the same result type.
        /// </summary>
        Task<TResult> ShowBusyCursor<TResult>(Task<TResult> task);
        Task<TResult> ShowBusyCursor<TResult>(Func<Task<TResult>> func);
        void ShowError(Exception exception);
        void ShowError(string message);
        void ShowError(IEnumerable<IError> errors);
        /// <summary>
        /// Overloads for Result and Result&lt;T&gt; from FluentResults.
        /// </summary>
        void ShowErrorsIfAny(Result result);
        void ShowErrorsIfAny<T>(Result<T> result);
        void ShowInfo(string message);
        void ShowStatusMessage(string message);
        void ShowWarning(string message);
        /// <summary>
        /// Both prompts return the WPF MessageBoxResult.
        /// </summary>
        MessageBoxResult ShowYesNoCancel(string message);
        MessageBoxResult ShowYesOrNo(string message);
        void RefreshTaskScreen();
    }
}
