using System.Reflection;
using SR1Infos;

[assembly: AssemblyProduct(SR1AssemblyInfos.g_sAssemblyProduct)]
[assembly: AssemblyCompany(SR1AssemblyInfos.g_sAssemblyCompany)]
[assembly: AssemblyCopyright(SR1AssemblyInfos.g_sAssemblyCopyright)]
[assembly: AssemblyTrademark(SR1AssemblyInfos.g_sAssemblyTrademark)]
[assembly: AssemblyVersion(SR1AssemblyInfos.g_sAssemblyVersion)]
[assembly: AssemblyFileVersion(SR1AssemblyInfos.g_sAssemblyFileVersion)]
