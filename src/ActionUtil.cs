using System;
using System.Collections.Generic;
using QuavaVex.Services;

/// <summary>
/// Runs lists of listeners. Each runs over a copy, so a listener may add or remove listeners.
/// </summary>
public static class ActionUtil
{
    public static void RunActionList(this List<Action> actions)
    {
        foreach (Action action in actions.ToArray())
        {
            action();
        }
    }

    public static void RunActionListWithArguments<T>(List<Action<T>> actions, T argument)
    {
        foreach (Action<T> action in actions.ToArray())
        {
            action(argument);
        }
    }

    public static void RunActionListWithArguments<T1, T2>(this List<Action<T1, T2>> actions, T1 first, T2 second)
    {
        foreach (Action<T1, T2> action in actions.ToArray())
        {
            action(first, second);
        }
    }

    public static void RunActionListWithArguments<T1, T2, T3>(List<Action<T1, T2, T3>> actions, T1 first, T2 second, T3 third)
    {
        foreach (Action<T1, T2, T3> action in actions.ToArray())
        {
            action(first, second, third);
        }
    }

    /// <summary>A listener that throws is logged, and the others still run.</summary>
    public static void TryRunActionListWithArguments<T>(this List<Action<T>> actions, T argument)
    {
        foreach (Action<T> action in actions.ToArray())
        {
            try
            {
                action(argument);
            }
            catch (Exception e)
            {
                ErrorInformer.AddException(e);
            }
        }
    }
}
