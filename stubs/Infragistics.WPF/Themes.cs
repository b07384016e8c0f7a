// Stand-in for the control library's ThemeBase, as far as 004 uses it: building the pack URI of a theme
// resource dictionary inside an assembly.
using System;

namespace Infragistics.Themes
{
    public abstract class ThemeBase
    {
        /// <summary>
        /// Returns "pack://application:,,,/{assembly short name};component/{path}" for a path relative to
        /// the assembly (backslashes become slashes).
        /// </summary>
        public static string BuildLocationString(string assemblyFullName, string path)
        {
            if (string.IsNullOrEmpty(assemblyFullName))
                throw new ArgumentNullException(nameof(assemblyFullName));
            if (path == null)
                throw new ArgumentNullException(nameof(path));

            string assemblyName = assemblyFullName.Split(',')[0].Trim();
            string relativePath = path.Replace('\\', '/').TrimStart('/');
            return $"pack://application:,,,/{assemblyName};component/{relativePath}";
        }
    }
}
