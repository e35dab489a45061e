/*
 * Mirrors System.Environment's static properties and methods as instance members, so code that
 * reads the command line, variables, special folders, machine or user names, or sets the exit code
 * can be handed fixed values in a test.
 */
using System;
using System.Collections;

namespace NetPerf.Common.SystemStubs
{
    /// <summary>
    /// The members of <see cref="System.Environment"/> that the stub class hands on to, so that a test can replace them.
    /// </summary>
    [MockForClass(typeof(System.Environment))]
    public interface IEnvironmentStub
    {
        string CommandLine { get; }
        string CurrentDirectory { get; set; }
        /// <summary>
        /// ExitCode is the value the process reports when it ends without an explicit Exit call.
        /// </summary>
        int ExitCode { get; set; }
        bool HasShutdownStarted { get; }
        string MachineName { get; }
        string NewLine { get; }
        OperatingSystem OSVersion { get; }
        int ProcessorCount { get; }
        string StackTrace { get; }
        string SystemDirectory { get; }
        /// <summary>
        /// TickCount holds milliseconds since system start in an int, so it wraps to negative after
        /// about 24.9 days.
        /// </summary>
        int TickCount { get; }
        string UserDomainName { get; }
        bool UserInteractive { get; }
        string UserName { get; }
        Version Version { get; }
        long WorkingSet { get; }
        void Exit(int exitCode);
        string ExpandEnvironmentVariables(string name);
        void FailFast(string message);
        /// <summary>
        /// The first element is the program name, so the real arguments start at index 1.
        /// </summary>
        string[] GetCommandLineArgs();
        string GetEnvironmentVariable(string variable);
        string GetEnvironmentVariable(string variable, EnvironmentVariableTarget target);
        IDictionary GetEnvironmentVariables();
        IDictionary GetEnvironmentVariables(EnvironmentVariableTarget target);
        string GetFolderPath(Environment.SpecialFolder folder);
        string[] GetLogicalDrives();
        void SetEnvironmentVariable(string variable, string value);
        void SetEnvironmentVariable(string variable, string value, EnvironmentVariableTarget target);
    }
}
