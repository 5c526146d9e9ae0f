// Stand-in for System.Management.Automation.Runspaces.Pipeline (Windows PowerShell SDK): the commands
// to run on a runspace, one after the other, piping each one's output into the next.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace System.Management.Automation.Runspaces
{
    public class Pipeline
    {
        private readonly Runspace runspace;
        private readonly List<Command> commands = new List<Command>();

        internal Pipeline(Runspace runspace)
        {
            this.runspace = runspace;
        }

        public IList<Command> Commands { get { return commands; } }

        public Collection<PSObject> Invoke()
        {
            using (PowerShell shell = PowerShell.Create())
            {
                shell.Runspace = runspace;
                foreach (Command command in commands)
                    shell.Commands.AddCommand(command);
                return shell.Invoke();
            }
        }
    }
}
