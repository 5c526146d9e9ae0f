// Assembly attributes of the Enterprise Library Common stand-in: the Logging stand-in adds its
// configuration section through the builder's internal members.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Microsoft.Practices.EnterpriseLibrary.Logging")]
