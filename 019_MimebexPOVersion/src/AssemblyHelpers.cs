/*
 * Reads this assembly's version through reflection, so callers get the number actually stamped at
 * build time.
 */
using System;
using System.IO;
using System.Reflection;

namespace Mimebex.PO.Version
{
    public static class AssemblyHelpers
    {
        #region GetMainAssemblyVersion

        private static System.Version GetCurrentAssemblyVersion()
        {
            return Assembly.GetAssembly(typeof (AssemblyHelpers)).GetName().Version;
        }

        private static string GetDirectoryForAssembly(Assembly assembly)
        {
            // CodeBase is a URI whose path is percent-escaped, so it is unescaped (for example %20
            // back to a space) before the directory is taken.
            var uri = new UriBuilder(assembly.CodeBase);

            string result = Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));

            return result;
        }

        public static System.Version GetVersion()
        {
            return GetCurrentAssemblyVersion();
        }
        #endregion
    }

}
