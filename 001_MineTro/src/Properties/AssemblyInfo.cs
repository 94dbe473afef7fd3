using System.Reflection;
using System.Runtime.CompilerServices;
using MineTro.Utils;

[assembly: AssemblyTitle("MineTro")]
[assembly: AssemblyProduct("MineTro")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: MineTroProductVersionId("MineTro")]
[assembly: InternalsVisibleTo("MineTro.Tests")]
