/*
 * Walks the arguments once and collects commands in the order they appear. instrument and restore
 * absorb the values after them as assembly paths, using NextValue, which steps back when it meets
 * a known command or option. exclude, keyfile, backupdir and withoutsymbols attach to the single
 * instrument or restore command and must come after it. useconfig and basedir are held until the
 * loop ends. Then the base directory is made absolute, and either the configuration file is
 * expanded into commands or the instrument command gets the base directory. Any error returns at
 * once, without a command list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NetPerf.Common;
using NetPerf.Common.Configuration;

namespace NetPerf
{
    // Turns the command line into the command objects that ConsoleUI carries out
    static class NetPerfCommandLineParser
    {
        /// <summary>
        /// Option words that NextValue treats as the end of a run of values, together with the
        /// command names in HelpCommand.KnownCommands.
        /// </summary>
        private static readonly string[] Options =
            new string[]
            {
                "backupdir",
                "exclude",
                "withoutsymbols",
                "keyfile",
                "basedir",
                "pauseonerror"
            };

        public static ErrorTuple<List<object>> Parse(string[] args)
        {
            var commands = new List<object>();
            var parser = new CommandLineParser(args);
            InstrumentCommand instrument = null;
            FilePath configFile = null;
            string baseDir = null;

            // With no arguments at all the result is a single help command, because the loop below
            // finds nothing to read.
            if (!parser.HasAnyArguments)
            {
                commands.Add(new HelpCommand());
            }

            while (parser.MoveNext())
            {
                var word = parser.Current.AsKeyValue();
                string value = null;
                switch (word)
                {
                    case "help":
                        // the topic may be a command name itself, e.g. 'help instrument'
                        var topic = parser.MoveNext() ? Text(parser.Current) : null;
                        commands.Add(new HelpCommand(topic, NextValue(parser)));
                        break;

                    case "instrument":
                    case "restore":
                        // RestoreCommand is stored in the same variable, so restore takes the same
                        // options through the same code.
                        if (instrument != null)
                            return Error("Only one 'instrument' or 'restore' command may be given.");
                        instrument = word == "instrument" ? new InstrumentCommand() : new RestoreCommand();
                        commands.Add(instrument);
                        // Consumes values until a command, an option or the end. For example,
                        // 'instrument a.dll b.dll exclude X' adds two paths, and the next loop
                        // pass handles 'exclude'.
                        while ((value = NextValue(parser)) != null)
                        {
                            var assembly = FilePath.TryParse(value);
                            if (assembly.HasError)
                                return Error(assembly.ErrorMessage);
                            instrument.AssemblyPaths.Add(assembly.Data);
                        }
                        // For example, 'instrument withoutsymbols' ends here: NextValue steps back
                        // at the option, which leaves zero assemblies.
                        if (instrument.AssemblyPaths.Count == 0)
                            return Error("The '{0}' command needs at least one assembly.", word);
                        break;

                    case "points":
                        commands.Add(new PointsCommand());
                        break;

                    case "pauseonerror":
                        commands.Add(new PauseOnErrorCommand());
                        break;

                    case "withoutsymbols":
                        if (instrument == null)
                            return Error("'{0}' must follow the 'instrument' command.", word);
                        instrument.InstrumentWithoutSymbols = true;
                        break;

                    case "useconfig":
                    case "basedir":
                    case "backupdir":
                    case "exclude":
                    case "keyfile":
                        value = NextValue(parser);
                        if (value == null)
                            return Error("'{0}' needs a value. Use 'netperf help' for the syntax.", word);
                        // useconfig and basedir need no instrument command and may appear
                        // anywhere. If one is given twice, the later value wins.
                        if (word == "useconfig" || word == "basedir")
                        {
                            // TryParse is used only to validate. A non-blank error message aborts
                            // parsing before Parse is called on the value.
                            var path = word == "useconfig" ? FilePath.TryParse(value).ErrorMessage : DirectoryPath.TryParse(value).ErrorMessage;
                            if (!path.IsNullOrWhitespace())
                                return Error(path);
                            if (word == "useconfig")
                                configFile = FilePath.Parse(value);
                            else
                                baseDir = value;
                            break;
                        }
                        if (instrument == null)
                            return Error("'{0}' must follow the 'instrument' or 'restore' command.", word);
                        // exclude adds to a list on each use, while keyfile and backupdir are
                        // overwritten by a later occurrence.
                        if (word == "exclude")
                            instrument.Excludes.Add(value);
                        else if (word == "keyfile")
                            instrument.GlobalKeyFile = FilePath.Parse(value);
                        else
                            instrument.BackupDirectory = DirectoryPath.Parse(value);
                        break;

                    default:
                        return Error("Unrecognized argument '{0}'. Use 'netperf help' for the list of commands.", Text(parser.Current));
                }
            }

            // Without basedir the current directory is used. A relative basedir is turned into an
            // absolute path.
            var basePath = baseDir == null ? DirectoryPath.CurrentDirectory : DirectoryPath.Parse(baseDir);
            if (basePath.IsRelative)
                basePath = basePath.ToAbsolutePath();

            if (configFile != null)
            {
                // Only help and instrument or restore are rejected. points and pauseonerror may
                // still be given alongside useconfig.
                if (commands.Any(command => command is HelpCommand) || instrument != null)
                    return Error("No other command may be given with 'useconfig'.");
                var settings = InstrumentationSettingsParser.Read(configFile);
                if (settings.HasError)
                    return Error("Unable to read the configuration file '{0}': {1}", configFile, settings.ErrorMessage);
                // Commands from the configuration file are appended after those already collected
                // from the command line.
                commands.AddRange(FromSettings(settings.Data, basePath));
            }
            else if (instrument != null)
            {
                // Commands built from a configuration file get the base directory inside
                // FromSettings instead.
                instrument.SetBaseDirectory(basePath);
            }

            return ErrorTuple.Create(commands);
        }

        // The commands that a configuration file asks for: instrument, run the application and write the active reports.
        private static IEnumerable<object> FromSettings(IInstrumentationSettings settings, DirectoryPath basePath)
        {
            // An iterator method: the commands are built when Parse's AddRange enumerates it. The
            // instrument command always comes first, then the run command if the settings name an
            // application, then the summary report and the extract report.
            var instrument = new InstrumentCommand { GlobalKeyFile = settings.StrongNameKeyFile };
            instrument.AssemblyPaths.AddRange(settings.AssembliesToInstrument);
            instrument.Excludes.AddRange(settings.InstrumentationExclusions);
            instrument.SetBaseDirectory(basePath);
            yield return instrument;

            if (settings.ApplicationToRun != null)
            {
                yield return new RunExternalProcessCommand
                {
                    ApplicationToRun = Absolute(settings.ApplicationToRun, basePath),
                    ApplicationParameters = settings.ApplicationParameters,
                    ApplicationBasePath = settings.WorkingFolder.IsNullOrWhitespace() ? null : (string)Absolute(FilePath.Parse(settings.WorkingFolder), basePath)
                };
            }

            foreach (var report in new[] { settings.SummaryReport, settings.ExtractReport })
            {
                // Each report is skipped when it is null, inactive or has no output file.
                if (report != null && report.IsActive && report.OutputFile != null)
                    yield return new CreateReportCommand { OutputFile = Absolute(report.OutputFile, basePath), TypeOfReport = report.OutputType };
            }
        }

        private static FilePath Absolute(FilePath path, DirectoryPath basePath)
        {
            // Absolute paths are kept unchanged; relative ones are resolved against basePath.
            return path.IsAbsolute ? path : path.ToAbsolutePath(basePath);
        }

        // Returns the next argument when it is a value, not a command or option; otherwise stays put and returns null.
        private static string NextValue(CommandLineParser parser)
        {
            // At the end of the arguments it returns null without moving.
            if (!parser.MoveNext())
                return null;
            var word = parser.Current.AsKeyValue();
            if (HelpCommand.KnownCommands.Contains(word) || Options.Contains(word))
            {
                // Stepping back lets the caller's next MoveNext see this command or option again.
                parser.MovePrevious();
                return null;
            }
            return Text(parser.Current);
        }

        // The argument as it was typed: an absolute path on Unix starts with the key prefix.
        private static string Text(CommandLineArgument argument)
        {
            return argument.IsKey ? CommandLineArgument.DefaultKeyPrefix + argument.Value : argument.Value;
        }

        private static ErrorTuple<List<object>> Error(string format, params object[] args)
        {
            return new ErrorTuple<List<object>>(format, args);
        }
    }
}
