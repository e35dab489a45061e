/*
 * Checks the two configuration parsers: InstrumentationSettingsParser for .npconfig run settings
 * and AppConfigParser for the UI configuration file. Round-trip tests write a filled object, read
 * it back and compare fields. Other tests feed handwritten XML or missing files and expect
 * HasError with a message. The settings object is also its own validator: indexing it by property
 * name returns that property's error text, which is empty when the property is valid.
 */
using System.IO;
using System.Linq;
using NetPerf.Common;
using NetPerf.Common.Configuration;
using Xunit;

namespace NetPerf.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void NpconfigWrittenThenReadKeepsEverySetting()
        {
            var dir = TestFiles.NewFolder();
            // Touch creates a real file; the validation test below shows that a path to a file
            // that was never created is rejected.
            var exe = TestFiles.Touch(dir, "app.exe");
            // The later checks expect only the two added assemblies and the one exclusion, so the
            // default lists start empty.
            var settings = InstrumentationSettingsParser.DefaultSettings;
            settings.ApplicationToRun = exe;
            settings.ApplicationParameters = "-x 1";
            settings.AssembliesToInstrument.Add(exe);
            settings.AssembliesToInstrument.Add(FilePath.Parse(Path.Combine(dir, "lib.dll")));
            settings.InstrumentationExclusions.Add("Test*");
            // The key file and lib.dll never exist; after reading, only their file names are
            // compared.
            settings.StrongNameKeyFile = FilePath.Parse(Path.Combine(dir, "key.snk"));
            settings.WorkingFolder = Path.Combine(dir, "work");
            settings.SummaryReport = new ReportSetting { IsActive = true, OutputFile = FilePath.Parse(Path.Combine(dir, "s.html")) };
            settings.ExtractReport = new ReportSetting { IsActive = false, OutputFile = FilePath.Parse(Path.Combine(dir, "e.xml")) };
            // The test never creates the "sub" folder, so Write has to create it for the save to
            // succeed.
            var file = FilePath.Parse(Path.Combine(dir, "sub", "run.npconfig"));

            Assert.True(InstrumentationSettingsParser.Write(file, settings).WasSuccess);
            var read = InstrumentationSettingsParser.Read(file);

            Assert.True(read.WasSuccess, read.ErrorMessage);
            var data = read.Data;
            Assert.Equal(exe, data.ApplicationToRun);
            Assert.Equal("-x 1", data.ApplicationParameters);
            // Only file names are compared, in the order they were added.
            Assert.Equal(new[] { "app.exe", "lib.dll" }, data.AssembliesToInstrument.Select(a => a.FileName));
            Assert.Equal(new[] { "Test*" }, data.InstrumentationExclusions);
            Assert.Equal("key.snk", data.StrongNameKeyFile.FileName);
            Assert.Equal(Path.Combine(dir, "work"), data.WorkingFolder);
            Assert.True(data.SummaryReport.IsActive);
            // OutputType is never set by the test, yet it reads back as Summary here and as
            // Extract below, according to the slot each report was read into.
            Assert.Equal(NetperfReportType.Summary, data.SummaryReport.OutputType);
            Assert.Equal("s.html", data.SummaryReport.OutputFile.FileName);
            Assert.False(data.ExtractReport.IsActive);
            Assert.Equal(NetperfReportType.Extract, data.ExtractReport.OutputType);
            Assert.Equal("e.xml", data.ExtractReport.OutputFile.FileName);
        }

        [Fact]
        public void NpconfigWithUnknownElementOrMissingFileGivesAnError()
        {
            var dir = TestFiles.NewFolder();
            var file = Path.Combine(dir, "bad.npconfig");
            // The root element and version are valid, but the child element is unknown to the
            // parser; the error text must name it.
            File.WriteAllText(file, "<netperfsettings version=\"1\"><colour>red</colour></netperfsettings>");

            var read = InstrumentationSettingsParser.Read(FilePath.Parse(file));
            var missing = InstrumentationSettingsParser.Read(FilePath.Parse(Path.Combine(dir, "none.npconfig")));

            Assert.True(read.HasError);
            Assert.Contains("colour", read.ErrorMessage);
            Assert.True(missing.HasError);
        }

        [Fact]
        public void NpconfigReportWithChildElementIsRead()
        {
            var file = Path.Combine(TestFiles.NewFolder(), "child.npconfig");
            // A child element inside summaryReport must be skipped without losing that element's
            // attributes or the keyfile element after it.
            File.WriteAllText(file, "<netperfsettings version=\"1\"><summaryReport active=\"True\" outputFile=\"s.html\"><note /></summaryReport><keyfile>k.snk</keyfile></netperfsettings>");

            var read = InstrumentationSettingsParser.Read(FilePath.Parse(file));

            Assert.True(read.WasSuccess, read.ErrorMessage);
            Assert.Equal("s.html", read.Data.SummaryReport.OutputFile.FileName);
            Assert.Equal("k.snk", read.Data.StrongNameKeyFile.FileName);
        }

        [Fact]
        public void SettingsReportMissingExecutableNoAssembliesAndActiveReportWithoutFile()
        {
            var dir = TestFiles.NewFolder();
            var settings = InstrumentationSettingsParser.DefaultSettings;
            // The indexer takes a property name; an unset executable gives the "required" message.
            Assert.Equal("An executable is required.", settings["ApplicationToRun"]);
            settings.ApplicationToRun = FilePath.Parse(Path.Combine(dir, "gone.exe"));
            settings.SummaryReport = new ReportSetting { IsActive = true };
            settings.ExtractReport = new ReportSetting { IsActive = false };

            Assert.True(settings.HasError);
            // A path to a file that was never created gives a different message from no path at
            // all.
            Assert.Equal("The executable must exist.", settings["ApplicationToRun"]);
            Assert.Equal("At least one assembly must be selected for profiling.", settings["AssembliesToInstrument"]);
            Assert.Equal("A summary report file path is required.", settings["SummaryReport"]);
            // An inactive report needs no file, so its error is the empty string.
            Assert.Equal(string.Empty, settings["ExtractReport"]);

            settings.ApplicationToRun = TestFiles.Touch(dir, "app.exe");
            settings.AssembliesToInstrument.Add(settings.ApplicationToRun);
            settings.SummaryReport.OutputFile = FilePath.Parse(Path.Combine(dir, "s.html"));
            // Error is passed as the assertion message, so a failure shows which rule still fails.
            Assert.False(settings.HasError, settings.Error);

            settings.AssembliesToInstrument.Add(FilePath.Parse(Path.Combine(dir, "gone.dll")));
            // One missing assembly among existing ones is enough to bring the error back.
            Assert.NotEqual(string.Empty, settings["AssembliesToInstrument"]);
        }

        [Fact]
        public void UiConfigurationWrittenThenReadKeepsWindowRecentFilesAndOptions()
        {
            var dir = TestFiles.NewFolder();
            // ScreenHeight is never set here, yet 550 is expected back, so that value comes
            // through from DefaultConfig.
            var config = AppConfigParser.DefaultConfig;
            config.ParticipateInCEIP = false;
            config.HasFinishedFirstStartup = true;
            config.MainWindowPosition.ScreenLeft = 12.5;
            config.MainWindowPosition.ScreenState = 2;
            config.RecentSettingFiles.Add(FilePath.Parse(Path.Combine(dir, "a.npconfig")));
            config.ProblemReportingOptions.ContactOption = ReportOnError.Never;
            config.ProblemReportingOptions.UserEmail = "dev@example.com";
            // The test does not create the NetPerf sub folder beforehand.
            var file = FilePath.Parse(Path.Combine(dir, "NetPerf", "UiConfiguration.xml"));

            Assert.True(AppConfigParser.Write(file, config).WasSuccess);
            var read = AppConfigParser.Read(file);

            Assert.True(read.WasSuccess, read.ErrorMessage);
            Assert.False(read.Data.ParticipateInCEIP);
            Assert.True(read.Data.HasFinishedFirstStartup);
            Assert.Equal(12.5, read.Data.MainWindowPosition.ScreenLeft);
            Assert.Equal(550, read.Data.MainWindowPosition.ScreenHeight);
            Assert.Equal(2, read.Data.MainWindowPosition.ScreenState);
            Assert.Equal("a.npconfig", read.Data.RecentSettingFiles.Single().FileName);
            Assert.Equal(ReportOnError.Never, read.Data.ProblemReportingOptions.ContactOption);
            Assert.Equal("dev@example.com", read.Data.ProblemReportingOptions.UserEmail);
            // A missing UI configuration file is reported as an error rather than read as
            // defaults.
            Assert.True(AppConfigParser.Read(FilePath.Parse(Path.Combine(dir, "none.xml"))).HasError);
        }
    }
}
