/*
 * Returns the executing assembly's version as dotted text from its Version.
 */
using System;

namespace NorbeVel.PP_SDK
{
    public class VersionInfo
    {
        public static string GetVersion()
        {
            return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
    }
}
