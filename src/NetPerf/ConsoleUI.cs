using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics;
using NetPerf.Common;
using NetPerf.Core;
using System.Reflection;
using System.Diagnostics.Contracts;

namespace NetPerf
{
    /// <summary>
    /// Each run does exactly one of three things: show help, restore backups, or instrument and
    /// then optionally run a process and write reports.
    /// </summary>
    public static class ConsoleUI
    {
        /// <summary>
        /// Gets or sets a value indicating whether [error during execution].
        /// </summary>
        /// <value>
        ///     <c>true</c> if [error during execution]; otherwise, <c>false</c>.
        /// </value>
        public static bool ErrorDuringExecution
        {
            get { return _errorDuringExecution; }
            set { _errorDuringExecution = value; }
        }

        /// <summary>
        /// Static, and never reset inside Main. Any failing step sets it, and only the end of Main
        /// reads it, for the error message and the optional pause.
        /// </summary>
        private static bool _errorDuringExecution = false;

        /// <summary>
        /// This is the Main entry point for the console application.
        /// </summary>
        /// <param name="args"></param>
        public static void Main(string[] args)
        {
            // Track total console app time

            Stopwatch stopwatch = new Stopwatch();

            // Only matters when an error happened; the pause keeps the console open for reading
            // the output.
            var pause = false;

            try
            {
                Console.WriteLine(string.Empty);
                Console.Write("DotNetPerf Timing Console v");

                Console.WriteLine(VersionInformation.GetFileVersion(Assembly.GetExecutingAssembly()));
                Console.WriteLine(VersionInformation.Copyright(Assembly.GetExecutingAssembly()));
                Console.WriteLine("http://www.timing-tool.example or follow @timingtool for more information.");
                Console.WriteLine(string.Empty);
                Console.WriteLine(string.Empty);

                // Wire up exception handling
                AppDomain currentDomain = AppDomain.CurrentDomain;
                currentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

                // Start measuring total console app time
                stopwatch.Start();

                // Parse command-line arguments.
                var parseResult = NetPerfCommandLineParser.Parse(args);

                // This return skips the total time and the error pause below, because they follow
                // the try block rather than sitting in a finally.
                if (parseResult.HasError)
                {
                    Console.WriteLine(parseResult.ErrorMessage);
                    return;
                }
                Console.WriteLine("args passed:" + String.Join(" ", args));

                // Pull out the commands; use the appropriate command type depending
                // on the kind of feature the user wants to use.

                var data = parseResult.Data;
                // Only the first help command counts; its presence alone stops every other action.
                var help = (
                    from data_item in data
                    where data_item is HelpCommand
                    select (HelpCommand)data_item
            ).FirstOrDefault();

                // Restore commands are kept out of this list, so a restore never runs as an
                // instrumentation. These queries are deferred and re-filter data each time they
                // are enumerated.
                var instruments = from cmd in data
                                  where (cmd is InstrumentCommand && !(cmd is RestoreCommand))
                                  select (InstrumentCommand)cmd;

                var restores = from cmd in data
                               where (cmd is RestoreCommand)
                               select (RestoreCommand)cmd;

                var processes = from cmd in data
                                where (cmd is RunExternalProcessCommand)
                                select (RunExternalProcessCommand)cmd;

                var reports = from cmd in data
                              where (cmd is CreateReportCommand)
                              select (CreateReportCommand)cmd;

                // Only the presence of the points command matters; it just turns on
                // InstrumentPoints for the instrument command below.
                var generatePoints = (
                    from data_item in data
                    where data_item is PointsCommand
                    select data_item).Select(cmd => (PointsCommand)cmd).FirstOrDefault();

                

                

                var pauseOnError = (
                    from data_item in data
                    where data_item is PauseOnErrorCommand
                    select data_item).Select(cmd => (PauseOnErrorCommand)cmd).FirstOrDefault();

                if(pauseOnError!=null)
                {
                    pause = true;
                }

                // Precedence is help, then restore, then instrument. Restore returns early, so a
                // run with both restore and instrument commands only restores.
                if (null != help)
                {
                    help.DisplayHelp();
                    return;
                }
                else if (restores.IsNotEmpty())
                {
                    foreach (RestoreCommand restoreCmd in restores)
                    {
                        foreach (var relAssemblyPath in restoreCmd.AssemblyPaths)
                        {
                            // Relative paths resolve against the command's base directory, the
                            // same way the instrument step resolved them when it made the backups.
                            FilePath assemblyPath = relAssemblyPath.IsAbsolute
                                ? relAssemblyPath
                                : relAssemblyPath.ToAbsolutePath(restoreCmd.BaseDirectory);

                            FilePath symbolsPath = assemblyPath.ChangeExtension(".pdb");

                            DirectoryPath backupDir = restoreCmd.GetBackupDirForAssembly(assemblyPath);

                            // A missing backup directory skips the assembly without setting
                            // ErrorDuringExecution.
                            if (!System.IO.Directory.Exists(backupDir.FullPath))
                            {
                                Console.WriteLine("The backup directory '{0}' does not exist.", backupDir.FullPath);
                                Console.WriteLine("The assembly '{0}' will not be restored.", assemblyPath.FileName);
                                continue;
                            }

                            // The backup overwrites the instrumented file in place.
                            if (System.IO.File.Exists(assemblyPath.ChangeParentDirectory(backupDir)))
                            {
                                System.IO.File.Copy(assemblyPath.ChangeParentDirectory(backupDir), assemblyPath, true);
                                Console.WriteLine("Assembly '{0}' has been restored to{1}    '{2}'",
                                assemblyPath.FileName, Environment.NewLine, assemblyPath.ParentDirectory);
                            }
                            else
                            {
                                Console.WriteLine("Assembly '{0}' was not restored because it was not in the backup directory.",
                                    assemblyPath.FileName);
                            }

                            // Symbols are restored on their own, so an assembly can come back
                            // without its .pdb if only the assembly was backed up.
                            if (System.IO.File.Exists(symbolsPath.ChangeParentDirectory(backupDir)))
                            {
                                System.IO.File.Copy(symbolsPath.ChangeParentDirectory(backupDir), symbolsPath, true);
                                Console.WriteLine("Symbols for assembly '{0}' have been restored to{1}    '{2}'",
                                    assemblyPath.FileName, Environment.NewLine, symbolsPath.ParentDirectory);
                            }
                            else
                            {
                                Console.WriteLine("Symbols for assembly '{0}' were not restored because they were not in the backup directory.",
                                    assemblyPath.FileName);
                            }
                        }
                    }

                    // The restore branch prints its own total time because it returns before the
                    // common output at the end.
                    stopwatch.Stop();
                    Console.WriteLine("Total Time Taken: " + stopwatch.ElapsedMilliseconds + " ms");

                    return;
                }

                // SingleOrDefault throws when more than one instrument command was given; the
                // outer catch then marks the run as failed.
                var instrumentCmd = instruments.SingleOrDefault();

                if (null == instrumentCmd)
                {
                    // A missing instrument command is an error, but execution still reaches the
                    // total time output and the optional pause.
                    ErrorDuringExecution = true;
                    Console.WriteLine(string.Empty);
                    Console.WriteLine("Error: You must instrument at least one assembly.");
                    Console.WriteLine(string.Empty);
                }
                else 
                {
                    if (generatePoints != null)
                    {
                        instrumentCmd.InstrumentPoints = true;
                    }
                    // Perform instrumentation
                    InstrumentCommandResult instrumentResult = ExecuteInstrumentationCommand(instrumentCmd);

                    Console.WriteLine();

                    // Save the new instrumentation data, if there is any
                    if (instrumentResult.Factory.Assemblies.Count > 0)
                    {
                        // Written to the current working directory and overwritten on every run.
                        // NetPerf.Server reads this file to name methods.
                        instrumentResult.Factory.Save(FilePath.Parse("saved.xml"));
                        Console.WriteLine("Instrumentation data stored in 'saved.xml'");
                    }
                    else
                    {
                        // Nothing new to instrument is an error only when no assembly was found
                        // already instrumented. Rerunning over instrumented assemblies still goes
                        // on to run the process.
                        if (!instrumentResult.AssembliesAlreadyInstrumented)
                        {
                            ErrorDuringExecution = true;
                        }
                        Console.WriteLine("No assemblies were instrumented.");
                    }

                    Console.WriteLine(string.Empty);

                    // If instrumentation found some type of assembly on which to operate, continue
                    // execution
                    if (instrumentResult.Factory.Assemblies.Count > 0 || instrumentResult.AssembliesAlreadyInstrumented)
                    {
                        NamedPipeMessageProcessor processor = null;

                        // Perform process execution
                        var processCmd = processes.SingleOrDefault();

                        // SingleOrDefault above throws if more than one run command was given.
                        if (processCmd != null)
                        {
                            // The runtime assemblies are copied before the process starts so the
                            // instrumented code can load them when it starts sending messages.
                            CopyRequiredAssemblies(instrumentCmd,processCmd);
                            Console.WriteLine("Call External Process - Start: " + DateTime.Now.ToString());
                            processor = ExecuteRunProcessCommand(processCmd);
                            Console.WriteLine("Call External Process - End: " + DateTime.Now.ToString());
                        }

                        // Create report, if possible
                        if (reports.Count() > 0)
                        {
                            // NOTE: A report can be created only if data exists for it to create. Data will not 
                            // exist unless a process is run. If not reports are specified, we could choose
                            // we still run the process and not generate any reports. This may be
                            // desirable for someone who just wants the instrumented assemblies.

                            if (processor != null && processor.MethodEvents != null &&
                                (processor.MethodEvents.Count > 0))
                            {
                                // Use the TimingVisitor to calculate the timing data and populate the TimingData int class
                                var timing = new TimingVisitorBase(processor, processor);
                                var timingData = timing.GetTimingData();

                                double totalMethodTime = timingData.TotalMethodTime;
                                double totalChildTime = timingData.TotalChildTime;

                                // NOTE: Always selects the upper most caller for percentages.
                                var baseElement = timingData.TimingElements.First();

                                double methodTimePercent = (baseElement.MethodTime / totalMethodTime);
                                double childTimePercent = (baseElement.ChildTime / totalChildTime);

                                // Each report has its own try, so one failing report does not stop
                                // the others.
                                foreach (var cmd in reports)
                                {
                                    try
                                    {

                                        cmd.CreateReport(processor, timingData);
                                    }
                                    catch (Exception createReportEx)
                                    {
                                        ErrorDuringExecution = true;
                                        LoggingHelper.LogAndOutputError("Failed to write report:" + cmd.OutputFile.ToString() + " Reason:" + createReportEx.ToString());
                                    }
                                }
                            }
                            else
                            {
                                Console.WriteLine(string.Empty);
                                Console.WriteLine("Method Events Did not exist. No Reports to create. Please verify that you have instrumented the assemblies that were tested.");
                                Console.WriteLine(string.Empty);
                            }
                        }
                    }
                }

            }
            catch (Exception genExec)
            {
                // Any exception escaping the steps above lands here; the run still prints its
                // total time and may pause.
                ErrorDuringExecution = true;
                LoggingHelper.LogAndOutputError("General Failure that was not caught. Reason:" + genExec.ToString());
            }
            // Stop measuring total console app time
            stopwatch.Stop();
            Console.WriteLine("Total Time Taken: " + stopwatch.ElapsedMilliseconds + " ms");
            if (ErrorDuringExecution)
            {
                Console.WriteLine("");
                Console.WriteLine("");
                Console.WriteLine("Error during execution. Please read output and press return when complete");
            }
            if (ErrorDuringExecution)
            {
                // The run pauses only when it failed and pause-on-error was asked for, so
                // unattended runs never block.
                if (pause)
                {
                    Console.ReadLine();
                }
            }
        }

        /// <summary>
        /// Used to copy required assemblies to the executing folder of the external process. This can't always be done since it requires administrative
        /// </summary>
        /// <param name="command">The command.</param>
        private static void CopyRequiredAssemblies(InstrumentCommand instrument, RunExternalProcessCommand command)
        {
            // Which netperf folder are we using
            var folder = NetperfHelpers.NetperfFolder();

            // Copy to the executing folder
            var requires = new Func<string, bool>(
                   (path) =>
                   {
                       // A copy failure is reported unless the path is non-null, passes the write
                       // probe and contains "\Program Files". The path given is the destination
                       // file path.
                       return (path == null || !DirectoryHasFileCreatePermission(path)
                             || path.IndexOf(@"\Program Files", StringComparison.OrdinalIgnoreCase) == -1);
                   });
            // An unwritable executing folder gets a warning instead of a copy and does not set
            // ErrorDuringExecution.
            if (DirectoryHasFileCreatePermission(command.GetExecutingFolder()))
            {
                CopyAssembliesToFolder(folder, command.GetExecutingFolder(), requires);
            }
            else
            {
                CopyRequiredAssembliesOutputAccessWarning(command.GetExecutingFolder());
            }

            // Only copy to the application base path, if it is not the same folder as the executing path
            if (command.ApplicationBasePath != null)
            {
                // A base path equal to the executing folder is skipped by the _pathsCopied check
                // in CopyAssembliesToFolder, not here.
                if (DirectoryHasFileCreatePermission(command.ApplicationBasePath))
                {
                    CopyAssembliesToFolder(folder, command.ApplicationBasePath, requires);
                }
                else
                {
                    CopyRequiredAssembliesOutputAccessWarning(command.ApplicationBasePath);
                }

            }

            foreach (var asm in instrument.AssemblyPaths)
            {
                // Every instrumented assembly's folder gets the runtime assemblies, with no write
                // probe; every copy failure there is reported.
                CopyAssembliesToFolder(folder, asm.ParentDirectory, value => true);
            }
        }

        /// <summary>
        /// Copies the required assemblies output access warning.
        /// </summary>
        /// <param name="path">The path.</param>
        private static void CopyRequiredAssembliesOutputAccessWarning(string path)
        {
            Console.WriteLine("\r\n***Warning***\r\n");
            Console.WriteLine(string.Format("Application execution directory does not have write permission.\r\nAre you instrumenting assemblies in: '{0}'?", path));
            Console.WriteLine("");
        }
        /// <summary>
        /// Holds upper-cased absolute destination paths, so folders are compared without regard to
        /// case. It is never cleared, so each folder is copied to at most once per process.
        /// </summary>
        private static List<string> _pathsCopied = new List<string>();

        /// <summary>
        /// Probes by creating, writing and deleting a temp file with a GUID name. Any exception,
        /// including in the delete, returns false.
        /// </summary>
        private static bool DirectoryHasFileCreatePermission(string p)
        {
            var fileName = System.IO.Path.Combine(p, Guid.NewGuid().ToString() + ".tmp");
            try
            {
                using (var fs = System.IO.File.OpenWrite(fileName))
                {
                    // The byte's value does not matter; the write only proves that the file can be
                    // written.
                    fs.WriteByte(34);
                }
                System.IO.File.Delete(fileName);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Copies assemblies from the current NetPerf install folder.
        /// </summary>
        /// <param name="currentFolder">The current folder.</param>
        /// <param name="destinationFolder">The destination folder.</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Must catch general exceptions here.")]
        private static void CopyAssembliesToFolder(string currentFolder, string destinationFolder, Func<string, bool> reportError)
        {
            var netPerfAssemblies = new[] { "NetPerf.Client.dll", "Netperf.Core.dll", "Netperf.Core.Interfaces.dll", "NetPerf.Common.dll" };

            try
            {
                // Trailing backslashes are stripped so that "C:\app\" and "C:\app" give the same
                // key in _pathsCopied.
                while (currentFolder.EndsWith(@"\"))
                {
                    currentFolder = currentFolder.Substring(0, currentFolder.Length - 1);
                }
                while (destinationFolder.EndsWith(@"\"))
                {
                    destinationFolder = destinationFolder.Substring(0, destinationFolder.Length - 1);
                }

                FilePath currentFolderPath = FilePath.Parse(currentFolder);
                FilePath destinationFolderPath = FilePath.Parse(destinationFolder);

                if (!currentFolderPath.IsAbsolute)
                {
                    currentFolderPath = currentFolderPath.ToAbsolutePath();
                }
                if (!destinationFolderPath.IsAbsolute)
                {
                    destinationFolderPath = destinationFolderPath.ToAbsolutePath();
                }
                // The folder is recorded before copying, so a folder whose copies failed is not
                // tried again in this process.
                if (_pathsCopied.Contains(destinationFolderPath.ToString().ToUpperInvariant()))
                {
                    return;
                }

                _pathsCopied.Add(destinationFolderPath.ToString().ToUpperInvariant());

                foreach (var assembly in netPerfAssemblies)
                {
                    try
                    {
                        var source = System.IO.Path.Combine(currentFolderPath, assembly);
                        var dest = System.IO.Path.Combine(destinationFolderPath, assembly);
                        // Existing files are overwritten. Each file has its own try, so one
                        // failure does not stop the rest.
                        System.IO.File.Copy(source, dest, true);
                    }
                    catch (Exception fileCopyEx)
                    {
                        // Error writing file
                        if (reportError(System.IO.Path.Combine(destinationFolderPath, assembly)))
                        {
                            ErrorDuringExecution = true;
                            LoggingHelper.LogAndOutputError(string.Format("Error during copy of required assembly {0}. Reason:{1}. Try running as Administrator.", assembly, fileCopyEx.Message));
                        }
                    }
                }
            }
            catch (Exception exParse)
            {
                // Path errors are always reported, whatever reportError would say.
                ErrorDuringExecution = true;
                // Error parsing.
                LoggingHelper.LogAndOutputError(string.Format("Error parsing output path to copy of required assembly From:{0} To {1}. Reason:{2}",
                    currentFolder, destinationFolder, exParse.ToString()));
            }
        }

        /// <summary>
        /// Handle unhandled exceptions here
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", 
            Justification="Must catch general exceptions here.")]
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
        }

        /// <summary>
        /// Executes the run process command.
        /// </summary>
        /// <param name="runProcessCmd">The run process CMD.</param>
        /// <returns>A named pipe message processor to handle messages from the instrumented assemblies</returns>
        private static NamedPipeMessageProcessor ExecuteRunProcessCommand(RunExternalProcessCommand runProcessCmd)
        {
            // Returned even when starting or waiting fails, so the caller may get a processor with
            // no method events.
            var processor = new NamedPipeMessageProcessor();

            // The receiver is started before the process so messages sent right at startup are not
            // lost.
            using (var receiver = new NetPerf.Core.NamedPipesIMessageProcessorReceiverV1(
                processor, CoreConstants.PIPE_NAME, 1024, 4096))
            {
                try
                {
                    receiver.Start();

                    ProcessStartInfo startInfo = new ProcessStartInfo(
                        runProcessCmd.ApplicationToRun, runProcessCmd.ApplicationParameters);

                    // The working directory is the base path if one was given, otherwise the
                    // executable's own directory.
                    if (runProcessCmd.ApplicationBasePath != null)
                    {
                        startInfo.WorkingDirectory = runProcessCmd.ApplicationBasePath;
                    }
                    else
                    {
                        System.IO.FileInfo appFileInfo = new System.IO.FileInfo(
                            runProcessCmd.ApplicationToRun);
                        startInfo.WorkingDirectory = appFileInfo.DirectoryName;
                    }

                    Console.WriteLine("Waiting for '" + runProcessCmd.ApplicationToRun.FileName + "' ...");
                    Process process = Process.Start(startInfo);
                    // Blocks with no timeout until the external process exits.
                    process.WaitForExit();

                    // Reached only on success; after an exception the receiver is left to the
                    // using block's Dispose.
                    receiver.Stop();
                }
                catch (Exception execEx)
                {
                    ErrorDuringExecution = true;
                    LoggingHelper.LogAndOutputError(execEx.ToString());
                }

                return processor;
            }
        }

        /// <summary>
        /// Backs up and instruments every listed assembly that is found and not excluded. The
        /// result's Factory gathers the new instrumentation data.
        /// </summary>
        private static InstrumentCommandResult ExecuteInstrumentationCommand(InstrumentCommand instrumentCmd)
        {
            var result = new InstrumentCommandResult();
            result.Factory = new NetPerf.Common.Instrumentation.InstrumentFactory();

            // Convert the exclusion list from strings to wildcard objects
            var exclusions = (from exclude in instrumentCmd.Excludes
                              select new System.Text.RegularExpressions.Wildcard(exclude)).ToList();

            // Read a global key file from the instrument command
            FilePath globalKeyFile = ( !instrumentCmd.HasGlobalKeyFile) ? null :
                                    instrumentCmd.GlobalKeyFile.IsAbsolute
                                      ? instrumentCmd.GlobalKeyFile
                                      : instrumentCmd.GlobalKeyFile.ToAbsolutePath(instrumentCmd.BaseDirectory);

            // If the global keyfile path itself is bogus, error and return.
            if ((globalKeyFile != null) && !IsValidStrongNameKeyFile(globalKeyFile))
            {
                // A relative key file was resolved against the base directory above, because
                // IsValidStrongNameKeyFile requires an absolute path. Returning the empty factory
                // before touching any file makes Main report that nothing was instrumented.
                Console.WriteLine();
                Console.WriteLine("The provided strong-name keyfile is not valid.");
                Console.WriteLine("No assemblies will be instrumented.");
                return result;
            }

            // Work through each assembly specified in the instrument command.
            foreach (var relAssemblyPath in instrumentCmd.AssemblyPaths)
            {
                Console.WriteLine();

                // Relative assembly paths resolve against the command's base directory; the
                // symbols are expected next to the assembly with a .pdb extension.
                FilePath assemblyPath = relAssemblyPath.IsAbsolute ? relAssemblyPath :
                    relAssemblyPath.ToAbsolutePath(instrumentCmd.BaseDirectory);

                FilePath symbolsPath = assemblyPath.ChangeExtension(".pdb");

                // A missing assembly is skipped without setting ErrorDuringExecution.
                if (!System.IO.File.Exists(assemblyPath.FullPath))
                {
                    Console.WriteLine("Unable to find assembly '{0}'", assemblyPath);
                    Console.WriteLine("It will not be instrumented.");
                    continue;
                }

                // Should we check for a symbol file.
                bool hasSymbols = System.IO.File.Exists(symbolsPath.FullPath);

                // Symbols are required to instrument an assembly -- unless the user
                // specifically tells us to instrument an assembly w/o source information
                // or, the method is excluded from inclusion in the results. IE: We still
                // need to instrument so the rest of the method information is filled in.
                if (!hasSymbols && !instrumentCmd.InstrumentWithoutSymbols)
                {
                    // Skipping here leaves the assembly untouched; no backup is made.
                    Console.Write("Unable to find a symbol (*.pdb) file for assembly '{0}'. "
                        , assemblyPath.FileName);
                    Console.Write("The assembly will not be instrumented. To instrument assemblies "
                        + "w/o a symbol file, use the 'withoutsymbols' argument. ");
                    Console.Write("(Symbol files are searched for in the assembly's directory. The "
                        + "symbol file was not found in '{0}')", assemblyPath.ParentDirectory);
                    Console.WriteLine();
                    continue;
                }

                // Reached only when withoutsymbols was given; the assembly is instrumented without
                // source information.
                if (!hasSymbols)
                {
                    Console.Write("Unable to find a symbol (*.pdb) file for assembly '{0}'. "
                        , assemblyPath.FileName);
                    Console.Write("The assembly will be instrumented, but will not contain source "
                        + "file information. ");
                    Console.Write("(Symbol files are searched for in the assembly's directory. The "
                        + "symbol file was not found in '{0}')", assemblyPath.ParentDirectory);
                    Console.WriteLine();
                }

                // Ok, assuming that the assembly we are instrumenting is not excluded from having
                // its methods captured, we make a copy of the original assembly and its
                // symbols to a backup location, in case the user wants to restore the original
                // assembly later.
                if (!exclusions.Any(wildcard => wildcard.IsMatch(assemblyPath.FileNameWithoutExtension)))
                {
                    // Reached only for assemblies whose file name without extension matches no
                    // exclude wildcard. Excluded assemblies are neither backed up nor
                    // instrumented, and no message is printed for them.
                    if (IsFileStrongNameSigned(assemblyPath) && !instrumentCmd.HasGlobalKeyFile)
                    {
                        Console.Write("Assembly '{0}' is strong-name signed, but no strong-name keyfile ",
                            assemblyPath.FileName);
                        Console.Write("was provided to re-sign it. The assembly will not be instrumented. ");
                        Console.Write("To instrument strong-named assemblies, use the 'keyfile' argument to ");
                        Console.Write("specify the strong-name keyfile that will be used to resign the assembly ");
                        Console.Write("after instrumentation.");
                        Console.WriteLine();
                        continue;
                    }

                    // The backup location depends on the assembly path; restore uses the same call
                    // to find it again.
                    DirectoryPath backupDir = instrumentCmd.GetBackupDirForAssembly(assemblyPath);

                    // Make sure the backup directory exists.
                    if (!System.IO.Directory.Exists(backupDir.FullPath))
                    {
                        System.IO.Directory.CreateDirectory(backupDir.FullPath);
                    }

                    // Determine whether the assembly was already instrumented in a prior execution.
                    bool alreadyInstrumented = ILInstrumenter.IsAssemblyInstrumented(assemblyPath, hasSymbols ? symbolsPath : null);
                    // This check runs before the backup so an existing backup of the original is
                    // not replaced by an instrumented copy.
                    if (alreadyInstrumented)
                    {
                        result.AssembliesAlreadyInstrumented = true;
                    }

                    FilePath backupAssemblyPath = assemblyPath.ChangeParentDirectory(backupDir);
                    // A backup is copied when none exists or when the assembly is not yet
                    // instrumented. If the assembly is already instrumented and has no backup, the
                    // instrumented file itself becomes the backup.
                    if (!File.Exists(backupAssemblyPath) || !alreadyInstrumented)
                    {
                        // Save a backup copy of the original unmodified assembly and its symbols
                        System.IO.File.Copy(assemblyPath, backupAssemblyPath, true);

                        if (hasSymbols)
                        {
                            System.IO.File.Copy(symbolsPath, symbolsPath.ChangeParentDirectory(backupDir), true);
                        }
                    }

                    // Instrument the assembly
                    ILInstrumenter.InstrumentSequencePoints = instrumentCmd.InstrumentPoints;
                    // InstrumentSequencePoints is a static set just before this call, so it holds
                    // for every assembly in this command. This call is also made for assemblies
                    // found already instrumented.
                    ILInstrumenter.InstrumentAssembly(assemblyPath, hasSymbols ? symbolsPath : null,
                        globalKeyFile, (NetPerf.Common.Instrumentation.IInstrumentFactory)result.Factory);

                    // Report the status of instrumentation to the user.
                    if (alreadyInstrumented)
                    {
                    Console.WriteLine("Assembly '{0}' was instrumented in a prior execution.",
                        assemblyPath.FileName);
                    }
                    else
                    {
                        Console.WriteLine("Assembly '{0}' has been instrumented.",
                            assemblyPath.FileName);
                    }
                    Console.WriteLine("Backups of the assembly {0}are in{1}    '{2}'", hasSymbols ? "and its symbols " : "",
                        Environment.NewLine, backupDir);
                    Console.WriteLine("To undo the instrumentation, use the 'restore' command.");
                }
            }

            return result;
        }

        /// <summary>
        /// Determines whether the specified file is a valid strong name key
        /// file to use with re-signing instrumented strong-named assemblies.
        /// </summary>
        /// <param name="file">An absolute path to a key file.</param>
        /// <returns>
        /// 	<c>true</c> if the specified file is valid strong name key file;
        /// 	otherwise, <c>false</c>.
        /// </returns>
        private static bool IsValidStrongNameKeyFile(FilePath file)
        {
            Contract.Requires(file != null, "file");
            Contract.Requires(file.IsAbsolute);
            // Any exception, including a file that cannot be opened, counts as an invalid key
            // file.
            try
            {
                using(FileStream keyFileStream = File.Open(
                    file.FullPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // Try to create a key pair using the contents of the file. If the
                    // file is not actually a keyfile this will fail.
                    var publicKey = new StrongNameKeyPair(keyFileStream).PublicKey;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Determines whether the specified file is a strong-name signed assembly.
        /// </summary>
        /// <param name="file">An absolute path to an assembly file.</param>
        /// <returns>
        /// 	<c>true</c> if the file is strong-name signed; otherwise, <c>false</c>.
        /// </returns>
        private static bool IsFileStrongNameSigned(FilePath file)
        {
            Contract.Requires(file != null, "file");
            Contract.Requires(file.IsAbsolute);
            // NOTE: This uses Cecil because StrongNameIdentityPermission's
            // Matches API cannot handle matching if there is no third parameter
            // specified, only name and public key via the SecurityElement parameter.
            var assembly = Mono.Cecil.AssemblyDefinition.ReadAssembly(file.FullPath, new Mono.Cecil.ReaderParameters { InMemory = true });
            // The assembly was read with InMemory, so the file is not held open while it is later
            // backed up and rewritten. Having a public key counts as signed; the signature itself
            // is not checked.
            return assembly.Name.HasPublicKey;
        }


        /// <summary>
        /// Private data structure for us to return from ExecuteInstrumentationCommand
        /// </summary>
        private class InstrumentCommandResult
        {
            /// <summary>
            /// Set when any listed assembly was found already instrumented, even if others were
            /// newly instrumented.
            /// </summary>
            public bool AssembliesAlreadyInstrumented { get; set; }
            public NetPerf.Common.Instrumentation.IInstrumentationData Factory { get; set; }
        }
    }
}
