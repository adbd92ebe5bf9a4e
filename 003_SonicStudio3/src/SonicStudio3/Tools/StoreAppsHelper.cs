/*
 * Finds the package of a running process and the display name in that package's manifest.
 * GetPackagePath opens the process with the limited query right taken from ExeDataHelper. It turns
 * the process into its package full name, then into the install folder. FindPackageDisplayName
 * reads AppxManifest.xml from that folder and resolves an ms-resource name through
 * SHLoadIndirectString. Both methods give null on failure instead of throwing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;

namespace SonicStudio3.Tools
{
    /// <summary>
    /// Windows store (packaged) applications: the package of a process and its display name.
    /// </summary>
    public static class StoreAppsHelper
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetPackageFullName(IntPtr process, ref int length, StringBuilder fullName);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetPackagePathByFullName(string fullName, ref int length, StringBuilder path);

        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        private static extern int SHLoadIndirectString(string source, StringBuilder output, int size, IntPtr reserved);

        /// <summary>
        /// Packages exist from Windows 8 (6.2) on.
        /// </summary>
        public static bool IsSupported()
        {
            // The test uses >= so that any version from 6.2 up passes.
            return Environment.OSVersion.Version >= new Version(6, 2);
        }

        /// <summary>
        /// The install folder of the process's package, or null when the process is not packaged.
        /// </summary>
        public static string GetPackagePath(Process process)
        {
            IntPtr handle = ExeDataHelper.OpenProcess(ExeDataHelper.PROCESS_QUERY_LIMITED_INFORMATION, false, process.Id);
            if (handle == IntPtr.Zero)
            {
                return null;
            }
            try
            {
                var fullName = new StringBuilder(1024);
                int length = fullName.Capacity;
                // Both package calls return 0 on success. Any other result, such as for a process
                // that has no package, gives null.
                if (GetPackageFullName(handle, ref length, fullName) != 0)
                {
                    return null;
                }
                var path = new StringBuilder(1024);
                // The first call overwrote length with the name's length, so it is set back to the
                // new buffer's capacity.
                length = path.Capacity;
                return GetPackagePathByFullName(fullName.ToString(), ref length, path) == 0 ? path.ToString() : null;
            }
            finally
            {
                // This runs on every path after a successful open, including the early null
                // return.
                ExeDataHelper.CloseHandle(handle);
            }
        }

        /// <summary>
        /// DisplayName of the package manifest; an "ms-resource:" name is resolved in the package's
        /// resources. Null when it can't be found.
        /// </summary>
        public static string FindPackageDisplayName(string packagePath)
        {
            try
            {
                var manifest = new XmlDocument();
                manifest.Load(Path.Combine(packagePath, "AppxManifest.xml"));
                var ns = new XmlNamespaceManager(manifest.NameTable);
                // The manifest's default namespace varies between schema versions, so "m" is bound
                // to whatever the root element uses. Without the prefix, the XPath would match no
                // elements.
                ns.AddNamespace("m", manifest.DocumentElement.NamespaceURI);
                string displayName = manifest.SelectSingleNode("/m:Package/m:Properties/m:DisplayName", ns)?.InnerText;
                if (displayName == null || !displayName.StartsWith("ms-resource:"))
                {
                    return displayName;
                }

                string packageName = manifest.SelectSingleNode("/m:Package/m:Identity/@Name", ns)?.Value;
                string resource = displayName.Substring("ms-resource:".Length);
                string uri = resource.StartsWith("//") ? displayName
                    : "ms-resource://" + packageName + (resource.StartsWith("/") ? resource : (resource.Contains("/") ? "/" : "/resources/") + resource);
                // The folder's last segment is used as the package full name. The trailing
                // backslash is trimmed first, because otherwise GetFileName would return an empty
                // string.
                string fullName = Path.GetFileName(packagePath.TrimEnd('\\'));
                var output = new StringBuilder(1024);
                // Builds the "@{fullName?uri}" indirect-string form. A result of 0 means the
                // resource was loaded into output.
                return SHLoadIndirectString("@{" + fullName + "?" + uri + "}", output, output.Capacity, IntPtr.Zero) == 0 ? output.ToString() : null;
            }
            catch
            {
                // A missing or malformed manifest, a null path, or a root without a namespace all
                // end here and give null.
                return null;
            }
        }
    }
}
