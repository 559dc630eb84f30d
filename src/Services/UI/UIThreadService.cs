using System;
using System.Threading.Tasks;
using Avalonia.Threading;

namespace GameLauncher.Services.UI;

/// <summary>
/// Service for executing actions on the UI thread.
/// Uses Avalonia's Dispatcher to ensure thread-safe UI updates.
/// </summary>
public class UIThreadService : IUIThreadService
{
    /// <summary>
    /// Execute an action on the UI thread asynchronously (non-blocking).
    /// </summary>
    /// <param name="action">Action to execute on UI thread</param>
    public void RunOnUIThread(Action action)
    {
        if (action == null)
            throw new ArgumentNullException(nameof(action));

        // With no Avalonia Application running, the action is dropped without error rather than
        // run inline on the calling thread.
        if (Avalonia.Application.Current != null)
        {
            // The returned operation is not awaited, so this returns without waiting for the
            // action to run.
            Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(action);
        }
    }

    /// <summary>
    /// Execute an action on the UI thread and wait for completion (blocking).
    /// </summary>
    /// <param name="action">Action to execute on UI thread</param>
    public async Task RunOnUIThreadAsync(Action action)
    {
        if (action == null)
            throw new ArgumentNullException(nameof(action));

        if (Avalonia.Application.Current != null)
        {
            // Awaiting means the caller resumes only after the action has run on the UI thread.
            await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(action);
        }
    }

    /// <summary>
    /// Execute an async function on the UI thread and wait for completion.
    /// </summary>
    /// <param name="function">Async function to execute on UI thread</param>
    public Task RunOnUIThreadAsync(Func<Task> function)
    {
        if (function == null)
            throw new ArgumentNullException(nameof(function));

        if (Avalonia.Application.Current != null)
        {
            return Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(function);
        }
        
        // Callers awaiting this see success even though the function never ran.
        return Task.CompletedTask;
    }
}
