/*
 * Loads the lines of Config.ini into a shared static dictionary that other code reads by key, such
 * as the patch URL that Versions builds.
 */
using System.Collections.Generic;
using System.IO;
using LanleTra.Extensions;

namespace LanleTra.Utility
{
    public static class Config
    {
        public static Dictionary<string, string> Settings = new Dictionary<string, string>();

        // Reads the settings that ship beside the launcher
        public static void Load()
        {
            foreach (string line in File.ReadAllLines("Config.ini"))
            {
                if (!line.StartsWithLetter()) continue;
                string[] info = line.StripQuotes().SplitAny();
                // Assigning through the indexer means a repeated key, or a second Load, overwrites
                // the earlier value instead of throwing.
                Settings[info[0]] = info[1];
            }
        }
    }
}
