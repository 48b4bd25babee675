using System.Runtime.CompilerServices;
[assembly: InternalsVisibleTo("EyeXMediation.Tests")]
