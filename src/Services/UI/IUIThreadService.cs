/*
 * Runs work on the UI thread, either directly or awaitably, including async delegates.
 */
using System;
using System.Threading.Tasks;

namespace GameLauncher.Services.UI;

public interface IUIThreadService
{
    void RunOnUIThread(Action action);
    Task RunOnUIThreadAsync(Action action);
    Task RunOnUIThreadAsync(Func<Task> function);
}
