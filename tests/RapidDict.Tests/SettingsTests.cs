using System;
using System.IO;
using System.Text.Json;
using RapidDict.Variable;
using Xunit;

namespace RapidDict.Tests
{
    public class SettingsTests
    {
        private static readonly string SettingFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "RapidDict", "settings.json");

        [Fact]
        public void SavedSettingsComeBackOnLoadAndResetRestoresDefaults()
        {
            Si.DeleteSettingFile();
            Si.font_size = 18;
            Si.font_name = "Arial";
            Si.useEJdict = false;
            Si.doubleTapInterval = 450;
            Si.Save();
            // A hotkey chosen in the settings window: A (Key 44) with the operation key.
            var json = File.ReadAllText(SettingFile).Replace("\"operation_key\": 0", "\"operation_key\": 44");
            File.WriteAllText(SettingFile, json);
            Si.font_size = 6;
            Si.filenameEijiro = "kept while running";

            Si.Load();
            Assert.Equal(18, Si.font_size);
            Assert.Equal("Arial", Si.font_name);
            Assert.False(Si.useEJdict);
            Assert.Equal(450, Si.doubleTapInterval);
            Si.Save();
            Assert.Equal(44, JsonDocument.Parse(File.ReadAllText(SettingFile)).RootElement.GetProperty("operation_key").GetInt32());
            Assert.DoesNotContain("filename", File.ReadAllText(SettingFile));
            Assert.DoesNotContain("\"la\"", File.ReadAllText(SettingFile));

            Assert.True(Si.DeleteSettingFile());
            Assert.False(File.Exists(SettingFile));
            Assert.Equal(14, Si.font_size);
            Assert.True(Si.useEJdict);
            Assert.True(Si.double_modifier_key_radio);
            Assert.Equal(600, Si.sendKeyInterval);
        }

        [Fact]
        public void UnreadableSettingsFileLoadsDefaults()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SettingFile));
            File.WriteAllText(SettingFile, "{ not json");
            Si.font_size = 20;

            Si.Load();

            Assert.Equal(14, Si.font_size);
            Assert.True(Si.first_time);
            Si.DeleteSettingFile();
        }
    }
}
