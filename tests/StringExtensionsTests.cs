/*
 * Checks that Encrypt turns a version line into a different single-line string that Decrypt
 * restores exactly.
 */
using LanleTra.Extensions;
using Xunit;

namespace LanleTra.Tests
{
    public class StringExtensionsTests
    {
        [Fact]
        public void VersionFileRoundTrips()
        {
            string line = "Version=7".Encrypt();

            Assert.DoesNotContain("\n", line);
            Assert.NotEqual("Version=7", line);
            Assert.Equal("Version=7", line.Decrypt());
        }
    }
}
