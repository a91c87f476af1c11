/*
 * Returns the running assembly's version as a dotted four-part string.
 */
using System.Reflection;

namespace FSiOSvr
{
    class VersionManager
    {
        public static string appVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
    }
}
