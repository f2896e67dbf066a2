/*
 * Checks IniFile's static calls, with each test against its own temporary INI file: the
 * constructor points the shared IniFile.Path at a new unique name and Dispose deletes it.
 */
using System;
using System.IO;
using Xunit;

namespace mama.Tests
{
    /// <summary>
    /// Runs through the kernel32 stand-in in stubs/, which the test build puts beside the tests.
    /// </summary>
    public class IniFileTests : IDisposable
    {
        public IniFileTests()
        {
            IniFile.Path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ini");
        }

        public void Dispose()
        {
            File.Delete(IniFile.Path);
        }

        [Fact]
        public void WriteValue_ThenReadString()
        {
            IniFile.IniWriteValue("mysql", "ConnStr", "Server=a");
            IniFile.IniWriteValue("app", "Title", "账本 ü");
            IniFile.IniWriteValue("mysql", "User", "me");
            // Writing an existing key again replaces its value, so only Server=b is read back.
            IniFile.IniWriteValue("mysql", "ConnStr", "Server=b");

            Assert.Equal("Server=b", IniFile.ReadString("mysql", "ConnStr"));
            Assert.Equal("me", IniFile.ReadString("mysql", "User"));
            Assert.Equal("账本 ü", IniFile.ReadString("app", "Title"));
            Assert.Equal("", IniFile.ReadString("app", "User"));
            Assert.Equal("", IniFile.ReadString("none", "Title"));
        }

        [Fact]
        public void ReadIniAllKeys_ListsSectionInFileOrder()
        {
            // The padded y line checks that keys and values are trimmed, and [b] ends section a,
            // so x=3 is not listed.
            File.WriteAllText(IniFile.Path, "[a]\r\nz=1\r\n y = 2 \r\n[b]\r\nx=3\r\n");

            // Asking for A finds [a], so section names match regardless of case.
            Assert.Equal(new[] { "z=1", "y=2" }, IniFile.ReadIniAllKeys("A"));
            Assert.Empty(IniFile.ReadIniAllKeys("none"));
        }
    }
}
