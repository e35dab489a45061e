/*
 * Sends every environment query and change either to an IEnvironmentStub held in a private static
 * field or, when that field is null, straight to System.Environment, passing the same arguments.
 * Each member reads the field when it is called and makes exactly one call on one of the two
 * targets, so nothing is cached and the two targets never share state: a value set through the
 * interface is not seen by Environment, and the reverse. The class adds no checks of its own, so
 * argument rules and exceptions are those of whichever target handles the call. Declaring it in
 * namespace System makes it reachable wherever System is already imported.
 */
using System;
using System.Collections;
using System.Security;
using NetPerf.Common.SystemStubs;

namespace System {
    public static class EnvironmentStub {

        #region Private members

        /// <summary>
        /// Picks the target for every member: null selects the real Environment class. It is read
        /// separately by each call rather than captured once, so two calls in a row reach different
        /// targets if the field changes between them.
        /// </summary>
        private static IEnvironmentStub _interfaceStub = null;

        #endregion

        #region Properties

        public static string CommandLine {
            [SecuritySafeCritical]
            get {
                return ( _interfaceStub != null ) ? _interfaceStub.CommandLine : Environment.CommandLine;
            }
        }

        public static string CurrentDirectory {
            [SecuritySafeCritical]
            get {
                return ( _interfaceStub != null ) ? _interfaceStub.CurrentDirectory : Environment.CurrentDirectory;
            }
            [SecuritySafeCritical]
            set {
                // With the interface set, the new directory goes only to it and the process
                // working directory stays as it was, so relative paths resolved by the real file
                // and path APIs keep using the old directory.
                if ( _interfaceStub != null ) {
                    _interfaceStub.CurrentDirectory = value;
                }
                else {
                    Environment.CurrentDirectory = value;
                }
            }
        }

        public static int ExitCode {
            [SecuritySafeCritical]
            get {
                return ( _interfaceStub != null ) ? _interfaceStub.ExitCode : Environment.ExitCode;
            }
            [SecuritySafeCritical]
            set {
                // Only the chosen target records the code; with the interface set,
                // Environment.ExitCode keeps its earlier value, and that is the value the process
                // reports when it ends normally.
                if ( _interfaceStub != null ) {
                    _interfaceStub.ExitCode = value;
                }
                else {
                    Environment.ExitCode = value;
                }
            }
        }

        public static bool HasShutdownStarted {
            get {
                return ( _interfaceStub != null ) ? _interfaceStub.HasShutdownStarted : Environment.HasShutdownStarted;
            }
        }

        public static string MachineName {
            get {
                return ( _interfaceStub != null ) ? _interfaceStub.MachineName : Environment.MachineName;
            }
        }

        public static string NewLine {
            get {
                return ( _interfaceStub != null ) ? _interfaceStub.NewLine : Environment.NewLine;
            }
        }

        public static OperatingSystem OSVersion {
            get {
                return ( _interfaceStub != null ) ? _interfaceStub.OSVersion : Environment.OSVersion;
            }
        }

        public static int ProcessorCount {
            get {
                return ( _interfaceStub != null ) ? _interfaceStub.ProcessorCount : Environment.ProcessorCount;
            }
        }

        public static string StackTrace {
            [SecuritySafeCritical]
            get {
                return ( _interfaceStub != null ) ? _interfaceStub.StackTrace : Environment.StackTrace;
            }
        }

        public static string SystemDirectory {
            [SecuritySafeCritical]
            get {
                return ( _interfaceStub != null ) ? _interfaceStub.SystemDirectory : Environment.SystemDirectory;
            }
        }

        public static int TickCount {
            [SecuritySafeCritical]
            get {
                // A signed millisecond count since system start that wraps to negative after about
                // 24.9 days, so elapsed time should be taken as a difference: earlier =
                // int.MaxValue - 5 and later = int.MinValue + 4 give later - earlier = 10 in
                // unchecked arithmetic, the correct interval across the wrap.
                return ( _interfaceStub != null ) ? _interfaceStub.TickCount : Environment.TickCount;
            }
        }

        public static string UserDomainName {
            get {
                return ( _interfaceStub != null ) ? _interfaceStub.UserDomainName : Environment.UserDomainName;
            }
        }

        public static bool UserInteractive {
            get {
                return ( _interfaceStub != null ) ? _interfaceStub.UserInteractive : Environment.UserInteractive;
            }
        }

        public static string UserName {
            get {
                return ( _interfaceStub != null ) ? _interfaceStub.UserName : Environment.UserName;
            }
        }

        public static Version Version {
            get {
                return ( _interfaceStub != null ) ? _interfaceStub.Version : Environment.Version;
            }
        }

        public static long WorkingSet {
            [SecuritySafeCritical]
            get {
                return ( _interfaceStub != null ) ? _interfaceStub.WorkingSet : Environment.WorkingSet;
            }
        }

        #endregion

        #region Public members

        [SecuritySafeCritical]
        public static void Exit(int exitCode) {
            // Environment.Exit ends the process and does not return; when the interface takes the
            // call, control comes back to the caller unless that implementation ends the process
            // itself, so code placed after Exit can run.
            if ( _interfaceStub != null ) {
                _interfaceStub.Exit(exitCode);
            }
            else {
                Environment.Exit(exitCode);
            }
        }

        [SecuritySafeCritical]
        public static string ExpandEnvironmentVariables(string name) {
            // The real call replaces each %NAME% with that variable's value and leaves names it
            // does not know exactly as written, so an unset variable stays visible in the result
            // rather than becoming empty.
            return ( _interfaceStub != null ) ? _interfaceStub.ExpandEnvironmentVariables(name) : Environment.ExpandEnvironmentVariables(name);
        }

        [SecurityCritical]
        public static void FailFast(string message) {
            if ( _interfaceStub != null ) {
                _interfaceStub.FailFast(message);
            }
            else {
                // The real call ends the process at once, without running pending finally blocks
                // or finalizers, so nothing after this point gets a chance to clean up.
                Environment.FailFast(message);
            }
        }

        [SecuritySafeCritical]
        public static string[] GetCommandLineArgs() {
            // From the real class, element 0 is the program's file name and the user's arguments
            // start at index 1.
            return ( _interfaceStub != null ) ? _interfaceStub.GetCommandLineArgs() : Environment.GetCommandLineArgs();
        }

        [SecuritySafeCritical]
        public static string GetEnvironmentVariable(string variable) {
            // The real call returns null, not an empty string, when the variable is not defined,
            // so callers must check for null before using the value.
            return ( _interfaceStub != null ) ? _interfaceStub.GetEnvironmentVariable(variable) : Environment.GetEnvironmentVariable(variable);
        }

        [SecuritySafeCritical]
        public static string GetEnvironmentVariable(string variable, EnvironmentVariableTarget target) {
            return ( _interfaceStub != null ) ? _interfaceStub.GetEnvironmentVariable(variable, target) : Environment.GetEnvironmentVariable(variable, target);
        }

        [SecuritySafeCritical]
        public static IDictionary GetEnvironmentVariables() {
            return ( _interfaceStub != null ) ? _interfaceStub.GetEnvironmentVariables() : Environment.GetEnvironmentVariables();
        }
        
        [SecuritySafeCritical]
        public static IDictionary GetEnvironmentVariables(EnvironmentVariableTarget target) {
            return ( _interfaceStub != null ) ? _interfaceStub.GetEnvironmentVariables(target) : Environment.GetEnvironmentVariables(target);
        }

        [SecuritySafeCritical]
        public static string GetFolderPath(Environment.SpecialFolder folder) {
            return ( _interfaceStub != null ) ? _interfaceStub.GetFolderPath(folder) : Environment.GetFolderPath(folder);
        }

        [SecuritySafeCritical]
        public static string[] GetLogicalDrives() {
            return ( _interfaceStub != null ) ? _interfaceStub.GetLogicalDrives() : Environment.GetLogicalDrives();
        }

        [SecuritySafeCritical]
        public static void SetEnvironmentVariable(string variable, string value) {
            // On the real class a null or empty value deletes the variable, and this overload
            // changes only the current process's copy.
            if ( _interfaceStub != null ) {
                _interfaceStub.SetEnvironmentVariable(variable, value);
            }
            else {
                Environment.SetEnvironmentVariable(variable, value);
            }
        }

        [SecuritySafeCritical]
        public static void SetEnvironmentVariable(string variable, string value, EnvironmentVariableTarget target) {
            if ( _interfaceStub != null ) {
                _interfaceStub.SetEnvironmentVariable(variable, value, target);
            }
            else {
                // The Machine and User targets make the change outlive the process, while Process
                // behaves like the two-argument overload.
                Environment.SetEnvironmentVariable(variable, value, target);
            }
        }

        #endregion
    }
}
