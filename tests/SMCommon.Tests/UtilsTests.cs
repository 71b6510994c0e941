/*
 * Tests for small helpers: the JSON file round trip in Utils, the several input forms
 * ConvertToDate accepts, switch parsing in AppCommandLine, and the expression checks in
 * PropertySupport.ExtractPropertyName, which uses the class's own members as targets.
 */
using System;
using System.Globalization;
using System.IO;
using talnenia.Common;
using talnenia.Controller;
using Xunit;

namespace SMCommon.Tests
{
    public class UtilsTests
    {
        [Fact]
        public void SaveJSONToFile_ThenReadJSONFromFile_GivesTheContentBack()
        {
            string file = Path.GetTempFileName();
            Utils.SaveJSONToFile(file, new { Name = "toaster", Count = 3 });

            Assert.Equal("{\"Name\":\"toaster\",\"Count\":3}", Utils.ReadJSONFromFile(file));
            // The file text differs from the JSON read back, so the file is stored in another
            // form; a file holding plain JSON reads as null, and so does a missing file.
            Assert.NotEqual(Utils.ReadJSONFromFile(file), File.ReadAllText(file));

            File.WriteAllText(file, "{\"Name\":\"plain\"}");
            Assert.Null(Utils.ReadJSONFromFile(file));
            File.Delete(file);
            Assert.Null(Utils.ReadJSONFromFile(file));
        }

        [Fact]
        public void ConvertToDate_ReadsCultureTextTicksAndEmpty()
        {
            var expected = new DateTime(2024, 3, 14, 10, 5, 0);
            Assert.Equal(expected, Utils.ConvertToDate(expected.ToString(CultureInfo.CurrentCulture)));
            // The tick count is also accepted; "2024" gives MinValue rather than 2024 ticks.
            Assert.Equal(expected, Utils.ConvertToDate(expected.Ticks.ToString()));
            // Arguments run left to right, so the upper bound DateTime.Now is taken after the call
            // and the result must fall within the five seconds before it.
            Assert.InRange(Utils.ConvertToDate(""), DateTime.Now.AddSeconds(-5), DateTime.Now);
            Assert.Equal(DateTime.MinValue, Utils.ConvertToDate("2024"));
        }

        [Fact]
        public void AppCommandLine_ReadsRegisteredAndUnregisteredSwitches()
        {
            var commandLine = new AppCommandLine();
            // -activationkey takes the next argument as its value, and /UNINSTALL is recognised
            // with a slash and in capitals.
            commandLine.Validate(new[] { "-activationkey", "ABC", "-debuglog", "/UNINSTALL" });

            Assert.Equal("ABC", commandLine.RegActivationKey);
            Assert.True(commandLine.IsDebugLog);
            Assert.True(commandLine.IsUninstalling);
            Assert.False(commandLine.ForceActiveCare);
            Assert.False(commandLine.IsAnalyze);
            // A switch that was not given reads as an empty string for the email but as null for
            // Profile.
            Assert.Equal("", commandLine.RegActivationEmail);
            Assert.Null(commandLine.Profile);
        }

        /// <summary>
        /// These members are targets for ExtractPropertyName: only the public instance property is
        /// accepted, while the field, the static property and a computed expression throw
        /// ArgumentException, and a null expression throws ArgumentNullException.
        /// </summary>
        public string Name { get; set; }
        private static string StaticName { get; set; }
        private string field = "";

        [Fact]
        public void ExtractPropertyName_NamesAnInstancePropertyAndRejectsTheRest()
        {
            Assert.Equal("Name", PropertySupport.ExtractPropertyName(() => Name));
            Assert.Throws<ArgumentNullException>(() => PropertySupport.ExtractPropertyName<string>(null));
            Assert.Throws<ArgumentException>(() => PropertySupport.ExtractPropertyName(() => Name.Length + 1));
            Assert.Throws<ArgumentException>(() => PropertySupport.ExtractPropertyName(() => field));
            Assert.Throws<ArgumentException>(() => PropertySupport.ExtractPropertyName(() => StaticName));
        }
    }
}
