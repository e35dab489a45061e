/*
 * Prints netperf usage text to the console, either a general summary or the text for one command
 * or topic. A HelpCommand captures the requested command and its argument at construction and
 * builds a case-insensitive table from topic names to private printing methods. DisplayHelp then
 * picks one of three outputs: the summary when both values are blank, the summary behind an
 * 'Unrecognized help topic' line when the name is not in the table, or the matching method framed
 * by blank lines. The instrument and restore texts share one method for their option descriptions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace NetPerf
{
    // An auxiliary object for displaying the proper help content for the
    // given command or topic
    [DebuggerDisplay("{_forCommand} {_forCommandArgument}")]
    class HelpCommand
    {
        /// <summary>
        /// The topic name looked up in _helpTopics; when it and _forCommandArgument are both blank,
        /// the general summary is shown instead.
        /// </summary>
        private readonly string _forCommand;
        /// <summary>
        /// Only tested for blankness in DisplayHelp; none of the printing methods read it.
        /// </summary>
        private readonly string _forCommandArgument;
        /// <summary>
        /// Maps topic names to the instance methods that print them, so the table is filled in the
        /// constructor rather than statically.
        /// </summary>
        private readonly Dictionary<string, Action> _helpTopics;

        /// <summary>
        /// Lists the top-level command names; 'points' appears here but has no entry in
        /// _helpTopics, so 'netperf help points' takes the unrecognized-topic branch.
        /// </summary>
        public static string[] KnownCommands =
            new string[]
            {
                "help",
                "instrument",
                "restore",
                "points",
                "useconfig"
            };

        // extra commands represent strings that aren't natively "commands" but are
        // still checked for when displaying help (i.e. help has extra arguments to accommodate these)
        private static string[] ExtraCommands =
            new string[]
            {
                "task",
                "tasks",
                "wildcards"
            };

        /// <summary>
        /// Both arguments are optional; with neither given, DisplayHelp prints the general summary.
        /// </summary>
        public HelpCommand(string command = null, string commandArgument = null)
        {
            _forCommand = command;
            _forCommandArgument = commandArgument;

            // OrdinalIgnoreCase lets 'Instrument' or 'TASKS' reach the same entry as the
            // lower-case names; a duplicate key here would make the collection initializer throw
            // during construction.
            _helpTopics =
                new Dictionary<string, Action>(StringComparer.OrdinalIgnoreCase)
                {
                    { "instrument", HelpForInstrument },
                    { "restore", HelpForRestore },
                    { "help", HelpForHelp },
                    { "useconfig", HelpForUseConfig },
                    { "task", HelpForTask },
                    { "tasks", HelpForTasks },
                    { "wildcards", HelpForWildcards }
                };
        }

        /// <summary>
        /// Static so the summary can be printed without building a HelpCommand; DisplayHelp also
        /// calls it for blank and unrecognized requests.
        /// </summary>
        public static void DisplayBasicHelp()
        {
            Console.WriteLine();

            Console.WriteLine("basic commands:");
            Console.WriteLine();

            Console.WriteLine("  help          ask for help on a topic or a command");
            Console.WriteLine("  instrument    create instrumented assemblies for profiling later");
            Console.WriteLine("  restore       restore assembly and symbol files backed up by 'instrument'");
            Console.WriteLine("  useconfig     use a configuration file created by the Netperf GUI");
            Console.WriteLine();

            Console.WriteLine("For additional help on a particular command, request it using the help command");
            Console.WriteLine("e.g. netperf help [command name]");
            Console.WriteLine();

            Console.WriteLine("additional help topics:");
            Console.WriteLine();

            Console.WriteLine("  tasks         help getting started");
            Console.WriteLine("  wildcards     description of wildcard patterns, and how netperf uses them");
            Console.WriteLine();

            Console.WriteLine("For additional help on a particular topic, request it using the help command");
            Console.WriteLine("e.g. netperf help [topic name]");
            Console.WriteLine();
        }

        public void DisplayHelp()
        {
            // Only when both the command and its argument are blank is the summary shown without a
            // topic lookup.
            if (_forCommand.IsNullOrWhitespace() && 
                _forCommandArgument.IsNullOrWhitespace())
            {
                DisplayBasicHelp();
                return;
            }

            // Unknown names, including listed commands that lack a table entry, print a notice
            // naming the requested topic and then the general summary, so the user still sees the
            // valid choices.
            if (!_helpTopics.ContainsKey(_forCommand))
            {
                Console.WriteLine();

                Console.WriteLine("Unrecognized help topic '{0}'", _forCommand);
                Console.WriteLine();

                DisplayBasicHelp();
                return;
            }

            Console.WriteLine();

            // Runs the mapped printing method; the blank lines before and after frame every
            // topic's text the same way.
            _helpTopics[_forCommand]();

            Console.WriteLine();
        }

        /// <summary>
        /// Prints usage, then the shared backupdir and exclude options, then the options only
        /// instrument describes: withoutsymbols and keyfile.
        /// </summary>
        private void HelpForInstrument()
        {
            Console.WriteLine("netperf instrument ASSEMBLIES [backupdir DIRECTORY] [exclude WILDCARD]");
            Console.WriteLine();

            Console.WriteLine("instruments the specified ASSEMBLIES");
            Console.WriteLine();

            Console.WriteLine("  attempts to instrument each ASSEMBLY file to gather various code metrics");
            Console.WriteLine("  when the assembly is executed within a process.");
            Console.WriteLine();

            Console.WriteLine("  ASSEMBLIES are copied into the backupdir before being instrumented");

            CommonOptionsForInstrumentAndRestore();

            Console.WriteLine();

            Console.WriteLine("  withoutsymbols");
            Console.WriteLine("    forces the instrumentation to continue even when no symbol (*.pdb)");
            Console.WriteLine("    file is found for an assembly. When this option is present, assemblies");
            Console.WriteLine("    with symbol files will be instrumented as normal, but assemblies without");
            Console.WriteLine("    symbol files will not be instrumented with source file information.");
            Console.WriteLine();

            Console.WriteLine("  keyfile FILE PATH");
            Console.WriteLine("    provide a strong-name keyfile that will be used to resign any assemblies");
            Console.WriteLine("    that are strong-name signed. If an assembly is strong-name signed and");
            Console.WriteLine("    no keyfile is provided, the assembly will not be instrumented.");
        }

        /// <summary>
        /// Starts with two blank lines to separate the options block from whatever the caller
        /// printed last; restore calls it at its very end, instrument before its own extra options.
        /// </summary>
        private void CommonOptionsForInstrumentAndRestore()
        {
            Console.WriteLine();
            Console.WriteLine();

            Console.WriteLine("options:");
            Console.WriteLine();

            Console.WriteLine("  backupdir DIRECTORY");
            Console.WriteLine("    sets the backup directory for the command, which is where all of the");
            Console.WriteLine("    ASSEMBLIES are stored prior to instrumentation. If this option is not");
            Console.WriteLine("    given, the default backupdir (for each assembly) is the directory of");
            Console.WriteLine("    the assembly with 'backup' appended.");
            // The doubled backslashes are C# escapes, so the console shows hello\assembly1.dll and
            // hello\backup\.
            Console.WriteLine("    e.g. if the assembly is \"hello\\assembly1.dll\" then the default");
            Console.WriteLine("    backupdir for the assembly is \"hello\\backup\\\"");
            Console.WriteLine();

            Console.WriteLine("  exclude WILDCARD");
            Console.WriteLine("    assemblies whose names match the WILDCARD will not be processed");
            Console.WriteLine("    this option can be used multiple times");
            Console.WriteLine();

            Console.WriteLine("    use 'netperf help wildcards' for information on WILDCARD syntax");
        }

        /// <summary>
        /// Prints restore usage with a worked pair of matching instrument and restore commands,
        /// then the options it shares with instrument.
        /// </summary>
        private void HelpForRestore()
        {
            Console.WriteLine("netperf restore ASSEMBLIES [backupdir DIRECTORY] [exclude WILDCARD]");
            Console.WriteLine();

            Console.WriteLine("reverses the effects of the 'instrument' command");
            Console.WriteLine();

            Console.WriteLine("  attempts to de-instrument the ASSEMBLY files by copying the backups that");
            Console.WriteLine("  the 'instrument' command created back to their original locations.");
            Console.WriteLine();

            Console.WriteLine("  to reliably undo the effects of the 'instrument' command, the 'restore'");
            Console.WriteLine("  arguments should be a mirror image of those given to 'instrument'");
            Console.WriteLine();

            Console.WriteLine("  for example, if the 'instrument' comand was");
            Console.WriteLine("    netperf instrument myassembly1.dll bin\\debug\\hello.exe");
            Console.WriteLine();

            Console.WriteLine("  then the 'restore' command to undo it would be");
            Console.WriteLine("    netperf restore myassembly1.dll bin\\debug\\hello.exe");

            CommonOptionsForInstrumentAndRestore();
        }

        /// <summary>
        /// Lists help, instrument, restore, task, tasks and wildcards as topics; useconfig also has
        /// a table entry but is not in this list.
        /// </summary>
        private void HelpForHelp()
        {
            Console.WriteLine("netperf help [COMMAND] [COMMAND-ARG (optional)]");
            Console.WriteLine();

            Console.WriteLine("  [COMMAND] is one of");
            Console.WriteLine("    help");
            Console.WriteLine("    instrument");
            Console.WriteLine("    restore");
            Console.WriteLine("    task");
            Console.WriteLine("    tasks");
            Console.WriteLine("    wildcards");
            Console.WriteLine();

            Console.WriteLine("  [COMMAND-ARG] is defined by each [COMMAND]");
            Console.WriteLine("    for the 'task' command: ");
            Console.WriteLine("      [COMMAND-ARG] is the task name to ask for help on.");
            Console.WriteLine("      use 'netperf help tasks' to see the list of available task names");
        }

        /// <summary>
        /// Prints usage for running a configuration file, including the rule that useconfig must be
        /// the only command given.
        /// </summary>
        private void HelpForUseConfig()
        {
            Console.WriteLine("netperf useconfig FILEPATH [basedir DIRECTORY]");
            Console.WriteLine();

            Console.WriteLine("executes the commands in FILEPATH configuration file");
            Console.WriteLine("NO OTHER COMMANDS MAY BE PRESENT WHEN THIS ONE IS USED");
            Console.WriteLine();

            Console.WriteLine("  The FILEPATH configuration file is created by the netperf UI and should");
            Console.WriteLine("  be changed at your own risk.");
            Console.WriteLine();

            Console.WriteLine("  Typically, such a file will contain commands to instrument several assemblies,");
            Console.WriteLine("  run an executable (that presumably uses those assemblies), and then create");
            Console.WriteLine("  one or more reports from the gathered data.");
        }

        /// <summary>
        /// Prints one fixed line whatever task name was passed.
        /// </summary>
        private void HelpForTask()
        {
            Console.WriteLine("Help for particular tasks is coming soon");
        }

        /// <summary>
        /// Reached through 'netperf help tasks', a topic the summary advertises; prints one fixed
        /// line.
        /// </summary>
        private void HelpForTasks()
        {
            Console.WriteLine("Help for 'tasks' is coming soon!");
        }

        /// <summary>
        /// Reached through 'netperf help wildcards', which the exclude option text points to;
        /// prints one fixed line.
        /// </summary>
        private void HelpForWildcards()
        {
            Console.WriteLine("Help for 'wildcards' is coming soon!");
        }
    }
}
