/*
 * Runs an action on the UI dispatcher: directly when already on it (or when there is none), else
 * through the dispatcher.
 */
using System;
using System.Windows;

namespace Infrastructure;

public static class DispatcherHelper
{
    public static void InvokeOrExecuteAction(Action action)
    {
        var dispatcher = Application.Current?.Dispatcher;

        if (dispatcher == null || dispatcher.CheckAccess())
        {
            action();
        }
        else
        {
            dispatcher.Invoke(action);
        }
    }
}
