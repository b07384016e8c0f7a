using System.Windows;
using EnsureThat;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Services;

/// <summary>
///     Abstract base class for services.
/// </summary>
public abstract class ServiceBase : ReactiveObject, IDisposable
{
    private readonly IMessageService _messageService;

    protected ServiceBase(IMessageService messageService)
    {
        _messageService = Ensure.Any.IsNotNull(messageService);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Derived services override this to release their own resources; the base holds nothing to
    /// free.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
    }

    /// <summary>
    ///     Runs a task on a background thread
    /// </summary>
    /// <typeparam name="TResult">The type of result.</typeparam>
    /// <param name="task">The task.</param>
    /// <param name="message">The message</param>
    /// <returns>The result of the task</returns>
    protected async Task<TResult> RunTask<TResult>(Func<Task<TResult>> task, string message)
    {
        // The overlay stays up until the awaited work finishes or throws, because disposing the
        // handle hides it.
        using (ShowBusyOverlay(message))
        {
            // The work runs on the thread pool so the WPF UI thread stays free to draw the
            // overlay.
            return await Task.Run(task);
        }
    }

    /// <summary>
    ///     Runs a task on a background thread
    /// </summary>
    /// <typeparam name="TResult">The type of result.</typeparam>
    /// <param name="task">The task.</param>
    /// <param name="message">The message</param>
    /// <returns>The result of the task</returns>
    protected async Task<TResult> RunTask<TResult>(Func<TResult> task, string message)
    {
        using (ShowBusyOverlay(message))
        {
            return await Task.Run(task);
        }
    }

    /// <summary>
    ///     Runs the task on a background thread
    /// </summary>
    /// <param name="task">The task.</param>
    /// <param name="message">The message</param>
    protected async Task RunTask(Action task, string message)
    {
        using (ShowBusyOverlay(message))
        {
            // An exception from the action surfaces here after the overlay is closed.
            await Task.Run(task);
        }
    }

    protected IDisposable ShowBusyOverlay(string? busyStatus = null)
    {
        return _messageService.ActivateBusyOverlay(busyStatus);
    }

    protected void ShowError(string message)
    {
        _messageService.ShowError(message);
    }

    protected void ShowInfo(string message)
    {
        _messageService.ShowInfo(message);
    }

    protected void ShowWarning(string message)
    {
        _messageService.ShowWarning(message);
    }

    protected MessageBoxResult ShowYesOrNo(string message)
    {
        return _messageService.ShowYesOrNo(message);
    }
}
