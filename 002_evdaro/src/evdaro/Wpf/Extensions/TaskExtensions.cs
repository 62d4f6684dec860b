using System.Windows.Controls;

namespace evdaro.Wpf.Extensions;

public static class TaskExtensions
{
    /// <summary>Runs <paramref name="beforeAction"/>, awaits the task, then runs <paramref name="afterAction"/> (also when the task fails).</summary>
    public static async Task RunAsync(this Task task, Action? beforeAction = null, Action? afterAction = null)
    {
        beforeAction?.Invoke();
        try
        {
            await task;
        }
        finally
        {
            afterAction?.Invoke();
        }
    }

    /// <summary>
    /// Runs <paramref name="action"/> with <paramref name="button"/> disabled, so it cannot be
    /// started twice, between <paramref name="beforeAction"/> and <paramref name="afterAction"/>.
    /// </summary>
    public static async Task RunAsync(Func<Task> action, Button? button = null, Action? beforeAction = null, Action? afterAction = null)
    {
        if (button != null)
            button.IsEnabled = false;
        beforeAction?.Invoke();
        try
        {
            await action();
        }
        finally
        {
            afterAction?.Invoke();
            if (button != null)
                button.IsEnabled = true;
        }
    }
}
