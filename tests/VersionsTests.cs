/*
 * Writes a temporary patch info file and points the Config settings at it through a file URI. It
 * then checks that GetLineForVersion returns the PATCH line for version 2.
 */
using System;
using System.IO;
using LanleTra.Extensions;
using LanleTra.Utility;
using Xunit;

namespace LanleTra.Tests
{
    [Collection("Config")]
    public class VersionsTests
    {
        [Fact]
        public void GetLineForVersionFindsPatchLine()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            // The STATUS line and the version 1 PATCH line must be passed over before the version
            // 2 match.
            File.WriteAllLines(Path.Combine(folder, "PatchInfo.txt"), new[] { "# Patch info", "", "STATUS 1", "PATCH 1 \"Patch1.zip\"", "PATCH 2 \"Patch2.zip\"" });
            // The trailing separator lets the concatenation with PatchInfo in GetLineForVersion
            // form a path inside the folder.
            Config.Settings["PatchDirectory"] = new Uri(folder + Path.DirectorySeparatorChar).AbsoluteUri;
            Config.Settings["PatchInfo"] = "PatchInfo.txt";

            string[] line = Versions.GetLineForVersion(2);

            Assert.Equal("2", line[1]);
            Assert.Equal("Patch2.zip", line[2].StripQuotes());
            Directory.Delete(folder, true);
        }
    }
}
