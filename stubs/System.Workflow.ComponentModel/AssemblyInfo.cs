// Assembly attributes of the Workflow ComponentModel stand-in: the runtime stand-in starts instances
// through its internal members.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("System.Workflow.Runtime")]
