// Stand-in for PowerShell (System.Management.Automation and .Runspaces), which this machine lacks.
// It runs nothing: Invoke writes each script it was handed to standard output, one line each,
// and returns no objects.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace System.Management.Automation
{
    public class PSObject
    {
    }
}

namespace System.Management.Automation.Runspaces
{
    public static class RunspaceFactory
    {
        public static Runspace CreateRunspace() => new Runspace();
    }

    public class Runspace
    {
        public void Open() { }

        public void Close() { }

        public Pipeline CreatePipeline() => new Pipeline();
    }

    public class Command
    {
        public Command(string text, bool isScript) { CommandText = text; IsScript = isScript; }

        public string CommandText { get; }
        public bool IsScript { get; }
    }

    public class CommandCollection : Collection<Command>
    {
        public void AddScript(string scriptContents) => Add(new Command(scriptContents, true));

        public void Add(string command) => Add(new Command(command, false));
    }

    public class Pipeline
    {
        public CommandCollection Commands { get; } = new CommandCollection();

        public Collection<PSObject> Invoke()
        {
            foreach (Command c in Commands)
                if (c.IsScript)
                    Console.WriteLine(c.CommandText);
            return new Collection<PSObject>();
        }
    }
}
