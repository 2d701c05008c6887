using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[assembly: Guid(SPConnectorLib.GlobalIdentifiers.LIBID_SPConnectorLib)]
[assembly: AssemblyDescription(SPConnectorLib.GlobalIdentifiers.AssemblyDescription)]
[assembly: InternalsVisibleTo("SPConnectorLib.Tests")]
