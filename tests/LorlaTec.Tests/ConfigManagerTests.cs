/*
 * Checks that settings saved through one ConfigManager are read back by a new ConfigManager opened
 * on the same file, as a restart would do.
 */
using System.IO;
using LorlaTec.Model;
using Xunit;

namespace LorlaTec.Tests
{
    public class ConfigManagerTests
    {
        [Fact]
        public void Saved_settings_are_there_when_the_program_starts_again()
        {
            string file = Path.GetTempFileName();
            // GetTempFileName creates an empty file, and deleting it leaves only a free path for
            // the manager to write.
            File.Delete(file);
            try
            {
                var configManager = new ConfigManager(file);
                configManager.SysConfig.Log = true;
                configManager.SysConfig.Language = 1;
                configManager.SysConfig.APassword = "encrypted";
                configManager.Save(false);

                var next = new ConfigManager(file).SysConfig;

                Assert.True(next.Log);
                Assert.Equal(1, next.Language);
                Assert.Equal("encrypted", next.APassword);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
