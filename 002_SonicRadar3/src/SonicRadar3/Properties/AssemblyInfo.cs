using System.Reflection;

// The suite's version, as SonicStudio3's Preferences page shows it; Settings.VersionText reads the file version.
[assembly: AssemblyVersion("3.6.20.45572")]
[assembly: AssemblyFileVersion("3.6.20.45572")]
