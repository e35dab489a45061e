/*
 * Sends path-string work and separator constants either to an IPathStub held in a private static
 * field or, when that field is null, to System.IO.Path. Most members are a single pass-through
 * with the same arguments. The params Combine instead builds its result by folding the pieces
 * through the two-argument Combine one at a time, reading the field on each step, so an interface
 * sees a series of pairwise calls rather than the whole list.
 */
using System;
using System.Security;
using NetPerf.Common.SystemStubs;

namespace System.IO {
    public static class PathStub {

        #region Private members

        /// <summary>
        /// Null selects the real Path class; it is read on each call and on each loop step of the
        /// params Combine.
        /// </summary>
        private static IPathStub _interfaceStub = null;

        #endregion

        #region Properties

        public static char AltDirectorySeparatorChar {
            get {
                return ( _interfaceStub != null ) ? _interfaceStub.AltDirectorySeparatorChar : Path.AltDirectorySeparatorChar;
            }
        }

        public static char DirectorySeparatorChar {
            get {
                return ( _interfaceStub != null ) ? _interfaceStub.DirectorySeparatorChar : Path.DirectorySeparatorChar;
            }
        }
        
        [Obsolete("Please use GetInvalidPathChars or GetInvalidFileNameChars instead.")]
        public static char[] InvalidPathChars {
            get {
                return ( _interfaceStub != null ) ? _interfaceStub.InvalidPathChars : Path.InvalidPathChars;
            }
        }

        public static char PathSeparator {
            get {
                return ( _interfaceStub != null ) ? _interfaceStub.PathSeparator : Path.PathSeparator;
            }
        }

        public static char VolumeSeparatorChar {
            get {
                return ( _interfaceStub != null ) ? _interfaceStub.VolumeSeparatorChar : Path.VolumeSeparatorChar;
            }
        }

        #endregion

        #region Public members

        public static string ChangeExtension(string path, string extension) {
            // A null extension removes the current one; ("a.txt", ".log") gives "a.log".
            return ( _interfaceStub != null ) ? _interfaceStub.ChangeExtension(path, extension) : Path.ChangeExtension(path, extension);
        }

        public static string Combine(string path1, string path2) {
            // If path2 is rooted, path2 is returned alone: (@"C:\a", @"\b") gives @"\b". Otherwise
            // a separator is added only when path1 does not already end with one.
            return ( _interfaceStub != null ) ? _interfaceStub.Combine(path1, path2) : Path.Combine(path1, path2);
        }

        public static string Combine(params string[] paths) {
            // Starting from an empty string works because combining an empty first part returns
            // the second part unchanged, so ("a", "b", "c") goes "a", then "a\b", then "a\b\c" on
            // Windows, and a rooted later piece discards everything before it, as in the pairwise
            // call.
            var fullPath = string.Empty;

            // A null array or an empty one yields an empty string rather than an exception; a null
            // element is passed on to Combine, and the real Path.Combine throws
            // ArgumentNullException for it.
            for ( var i = 0; paths != null && i < paths.Length; i++ ) {
                fullPath = ( _interfaceStub != null ) ? _interfaceStub.Combine(fullPath, paths[i]) : Path.Combine(fullPath, paths[i]);
            }

            return fullPath;
        }

        [SecuritySafeCritical]
        public static string GetDirectoryName(string path) {
            // The real call returns null for a null path or for a root such as @"C:\", so callers
            // walking up a tree must stop on null.
            return ( _interfaceStub != null ) ? _interfaceStub.GetDirectoryName(path) : Path.GetDirectoryName(path);
        }

        public static string GetExtension(string path) {
            return ( _interfaceStub != null ) ? _interfaceStub.GetExtension(path) : Path.GetExtension(path);
        }

        public static string GetFileName(string path) {
            return ( _interfaceStub != null ) ? _interfaceStub.GetFileName(path) : Path.GetFileName(path);
        }

        public static string GetFileNameWithoutExtension(string path) {
            return ( _interfaceStub != null ) ? _interfaceStub.GetFileNameWithoutExtension(path) : Path.GetFileNameWithoutExtension(path);
        }

        [SecuritySafeCritical]
        public static string GetFullPath(string path) {
            // Relative paths are resolved against the process working directory, which does not
            // follow EnvironmentStub.CurrentDirectory while that class's interface is set.
            return ( _interfaceStub != null ) ? _interfaceStub.GetFullPath(path) : Path.GetFullPath(path);
        }

        public static char[] GetInvalidFileNameChars() {
            return ( _interfaceStub != null ) ? _interfaceStub.GetInvalidFileNameChars() : Path.GetInvalidFileNameChars();
        }

        public static char[] GetInvalidPathChars() {
            return ( _interfaceStub != null ) ? _interfaceStub.GetInvalidPathChars() : Path.GetInvalidPathChars();
        }

        [SecuritySafeCritical]
        public static string GetPathRoot(string path) {
            return ( _interfaceStub != null ) ? _interfaceStub.GetPathRoot(path) : Path.GetPathRoot(path);
        }

        public static string GetRandomFileName() {
            // Only produces a name; no file is created.
            return ( _interfaceStub != null ) ? _interfaceStub.GetRandomFileName() : Path.GetRandomFileName();
        }

        [SecuritySafeCritical]
        public static string GetTempFileName() {
            // The real call creates an empty file on disk and returns its path, so the caller owns
            // that file and must delete it.
            return ( _interfaceStub != null ) ? _interfaceStub.GetTempFileName() : Path.GetTempFileName();
        }

        [SecuritySafeCritical]
        public static string GetTempPath() {
            return ( _interfaceStub != null ) ? _interfaceStub.GetTempPath() : Path.GetTempPath();
        }

        public static bool HasExtension(string path) {
            return ( _interfaceStub != null ) ? _interfaceStub.HasExtension(path) : Path.HasExtension(path);
        }

        public static bool IsPathRooted(string path) {
            return ( _interfaceStub != null ) ? _interfaceStub.IsPathRooted(path) : Path.IsPathRooted(path);
        }

        #endregion
    }
}
