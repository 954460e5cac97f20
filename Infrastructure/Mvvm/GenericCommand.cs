/*
 * A device command published on the event aggregator: the command name, its parameters and the
 * time it takes, with children that run after it in list order.
 */
using System.Collections.Generic;

namespace Infrastructure.Mvvm;

public class GenericCommand
{
    public string Command { get; }
    public string Parameters { get; }
    public int DelayInMilliseconds { get; }
    public List<GenericCommand> Children { get; } = new List<GenericCommand>();

    public GenericCommand(string command, string parameters, int delayInMilliseconds)
    {
        Command = command;
        Parameters = parameters;
        DelayInMilliseconds = delayInMilliseconds;
    }
}
