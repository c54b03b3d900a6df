using System.Reflection;

[assembly: AssemblyTitle("Visual AGI Picture Editor")]
[assembly: AssemblyVersion("1.0.0.0")]
