using System;
using System.IO;
using System.Net;
using System.Reflection;
using LanleTra.Extensions;

namespace LanleTra.Utility
{
    public static class Versions
    {
        // The launcher's own version, as the patch server's LAUNCHER line gives it
        public static int LauncherVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.Major;
        }

        // Gets the PATCH line of a version from the patch info file
        public static string[] GetLineForVersion(int version)
        {
            using (WebClient client = new WebClient())
            {
                using (StreamReader reader = new StreamReader(client.OpenRead(new Uri(Config.Settings["PatchDirectory"] + Config.Settings["PatchInfo"]))))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (!line.StartsWithLetter()) continue;
                        string[] info = line.SplitAny();
                        if (info[0] == "PATCH" && Convert.ToInt32(info[1]) == version)
                        {
                            return info;
                        }
                    }
                }
            }
            return null;
        }
    }
}
