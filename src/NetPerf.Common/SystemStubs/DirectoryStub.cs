/*
 * Sends each directory operation either to an IDirectoryStub held in a private static field or,
 * when that field is null, to System.IO.Directory with the same arguments. The choice is made
 * again on every call, so results, exceptions and changes on disk all come from whichever target
 * the field selects at that moment. A sequence such as CreateDirectory followed by Exists
 * therefore stays consistent only while the field is not changed between the two calls. Living in
 * System.IO lets code that already imports that namespace call DirectoryStub without another
 * using.
 */
using System.Security.AccessControl;
using NetPerf.Common.SystemStubs;
namespace System.IO
{
    // stub class to wrap Directory
    public static class DirectoryStub
    {
        /// <summary>
        /// Alternate target tested by every method below; a static reference field starts null, so
        /// until an IDirectoryStub is stored here every call touches the real file system.
        /// </summary>
        static IDirectoryStub _interfaceStub;

        /// <summary>
        /// On Directory this creates each missing folder along path and returns info for a
        /// directory that already exists instead of failing, so repeating the call for one path is
        /// harmless.
        /// </summary>
        public static DirectoryInfo CreateDirectory(string path)
        {
            return _interfaceStub != null ? _interfaceStub.CreateDirectory(path) : Directory.CreateDirectory(path);
        }

        public static DirectoryInfo CreateDirectory(string path, DirectorySecurity directorySecurity)
        {
            return _interfaceStub != null ? _interfaceStub.CreateDirectory(path, directorySecurity) : Directory.CreateDirectory(path, directorySecurity);
        }

        /// <summary>
        /// The one-argument Delete removes only an empty directory; Directory throws IOException
        /// when files or subfolders remain, while Delete(path, true) removes the contents first.
        /// </summary>
        public static void Delete(string path)
        {
            if(_interfaceStub != null) _interfaceStub.Delete(path); else Directory.Delete(path);
        }

        public static void Delete(string path, bool recursive)
        {
            if(_interfaceStub != null) _interfaceStub.Delete(path, recursive); else Directory.Delete(path, recursive);
        }

        /// <summary>
        /// Directory reports false instead of throwing for a null, empty or malformed path or one
        /// the caller may not read, so false does not prove the path is free to create.
        /// </summary>
        public static bool Exists(string path)
        {
            return _interfaceStub != null ? _interfaceStub.Exists(path) : Directory.Exists(path);
        }

        public static DirectorySecurity GetAccessControl(string path)
        {
            return _interfaceStub != null ? _interfaceStub.GetAccessControl(path) : Directory.GetAccessControl(path);
        }

        /// <summary>
        /// includeSections limits which parts of the security descriptor are read.
        /// </summary>
        public static DirectorySecurity GetAccessControl(string path, AccessControlSections includeSections)
        {
            return _interfaceStub != null ? _interfaceStub.GetAccessControl(path, includeSections) : Directory.GetAccessControl(path, includeSections);
        }

        /// <summary>
        /// The plain time getters and setters work in local time and the Utc ones in UTC; reading
        /// with a Utc getter and writing back through a local setter shifts the stamp by the local
        /// offset, e.g. one hour in a zone at UTC+1.
        /// </summary>
        public static DateTime GetCreationTime(string path)
        {
            return _interfaceStub != null ? _interfaceStub.GetCreationTime(path) : Directory.GetCreationTime(path);
        }

        public static DateTime GetCreationTimeUtc(string path)
        {
            return _interfaceStub != null ? _interfaceStub.GetCreationTimeUtc(path) : Directory.GetCreationTimeUtc(path);
        }

        /// <summary>
        /// Reads process-wide state, so a SetCurrentDirectory anywhere in the process changes what
        /// later relative paths resolve against.
        /// </summary>
        public static string GetCurrentDirectory()
        {
            return _interfaceStub != null ? _interfaceStub.GetCurrentDirectory() : Directory.GetCurrentDirectory();
        }

        public static string[] GetDirectories(string path)
        {
            return _interfaceStub != null ? _interfaceStub.GetDirectories(path) : Directory.GetDirectories(path);
        }

        public static string[] GetDirectories(string path, string searchPattern)
        {
            return _interfaceStub != null ? _interfaceStub.GetDirectories(path, searchPattern) : Directory.GetDirectories(path, searchPattern);
        }

        /// <summary>
        /// SearchOption.AllDirectories walks every subfolder below path, while the two shorter
        /// overloads search only its top level.
        /// </summary>
        public static string[] GetDirectories(string path, string searchPattern, SearchOption searchOption)
        {
            return _interfaceStub != null ? _interfaceStub.GetDirectories(path, searchPattern, searchOption) : Directory.GetDirectories(path, searchPattern, searchOption);
        }

        public static string GetDirectoryRoot(string path)
        {
            return _interfaceStub != null ? _interfaceStub.GetDirectoryRoot(path) : Directory.GetDirectoryRoot(path);
        }

        public static string[] GetFiles(string path)
        {
            return _interfaceStub != null ? _interfaceStub.GetFiles(path) : Directory.GetFiles(path);
        }

        public static string[] GetFiles(string path, string searchPattern)
        {
            return _interfaceStub != null ? _interfaceStub.GetFiles(path, searchPattern) : Directory.GetFiles(path, searchPattern);
        }

        public static string[] GetFiles(string path, string searchPattern, SearchOption searchOption)
        {
            return _interfaceStub != null ? _interfaceStub.GetFiles(path, searchPattern, searchOption) : Directory.GetFiles(path, searchPattern, searchOption);
        }

        /// <summary>
        /// Returns files and subdirectories together, each entry prefixed with path as it was
        /// passed in.
        /// </summary>
        public static string[] GetFileSystemEntries(string path)
        {
            return _interfaceStub != null ? _interfaceStub.GetFileSystemEntries(path) : Directory.GetFileSystemEntries(path);
        }

        public static string[] GetFileSystemEntries(string path, string searchPattern)
        {
            return _interfaceStub != null ? _interfaceStub.GetFileSystemEntries(path, searchPattern) : Directory.GetFileSystemEntries(path, searchPattern);
        }

        public static DateTime GetLastAccessTime(string path)
        {
            return _interfaceStub != null ? _interfaceStub.GetLastAccessTime(path) : Directory.GetLastAccessTime(path);
        }

        public static DateTime GetLastAccessTimeUtc(string path)
        {
            return _interfaceStub != null ? _interfaceStub.GetLastAccessTimeUtc(path) : Directory.GetLastAccessTimeUtc(path);
        }

        public static DateTime GetLastWriteTime(string path)
        {
            return _interfaceStub != null ? _interfaceStub.GetLastWriteTime(path) : Directory.GetLastWriteTime(path);
        }

        public static DateTime GetLastWriteTimeUtc(string path)
        {
            return _interfaceStub != null ? _interfaceStub.GetLastWriteTimeUtc(path) : Directory.GetLastWriteTimeUtc(path);
        }

        public static string[] GetLogicalDrives()
        {
            return _interfaceStub != null ? _interfaceStub.GetLogicalDrives() : Directory.GetLogicalDrives();
        }

        /// <summary>
        /// Directory returns null when path is a root, which has no parent, so callers must test
        /// before using the result.
        /// </summary>
        public static DirectoryInfo GetParent(string path)
        {
            return _interfaceStub != null ? _interfaceStub.GetParent(path) : Directory.GetParent(path);
        }

        /// <summary>
        /// On Directory the move throws when destDirName already exists or lies on a different
        /// volume.
        /// </summary>
        public static void Move(string sourceDirName, string destDirName)
        {
            if(_interfaceStub != null) _interfaceStub.Move(sourceDirName, destDirName); else Directory.Move(sourceDirName, destDirName);
        }

        public static void SetAccessControl(string path, DirectorySecurity directorySecurity)
        {
            if(_interfaceStub != null) _interfaceStub.SetAccessControl(path, directorySecurity); else Directory.SetAccessControl(path, directorySecurity);
        }

        public static void SetCreationTime(string path, DateTime creationTime)
        {
            if(_interfaceStub != null) _interfaceStub.SetCreationTime(path, creationTime); else Directory.SetCreationTime(path, creationTime);
        }

        public static void SetCreationTimeUtc(string path, DateTime creationTimeUtc)
        {
            if(_interfaceStub != null) _interfaceStub.SetCreationTimeUtc(path, creationTimeUtc); else Directory.SetCreationTimeUtc(path, creationTimeUtc);
        }

        /// <summary>
        /// Forwarded to Directory this changes the working directory for the whole process,
        /// affecting relative paths used by every thread.
        /// </summary>
        public static void SetCurrentDirectory(string path)
        {
            if(_interfaceStub != null) _interfaceStub.SetCurrentDirectory(path); else Directory.SetCurrentDirectory(path);
        }

        public static void SetLastAccessTime(string path, DateTime lastAccessTime)
        {
            if(_interfaceStub != null) _interfaceStub.SetLastAccessTime(path, lastAccessTime); else Directory.SetLastAccessTime(path, lastAccessTime);
        }

        public static void SetLastAccessTimeUtc(string path, DateTime lastAccessTimeUtc)
        {
            if(_interfaceStub != null) _interfaceStub.SetLastAccessTimeUtc(path, lastAccessTimeUtc); else Directory.SetLastAccessTimeUtc(path, lastAccessTimeUtc);
        }

        public static void SetLastWriteTime(string path, DateTime lastWriteTime)
        {
            if(_interfaceStub != null) _interfaceStub.SetLastWriteTime(path, lastWriteTime); else Directory.SetLastWriteTime(path, lastWriteTime);
        }

        public static void SetLastWriteTimeUtc(string path, DateTime lastWriteTimeUtc)
        {
            if(_interfaceStub != null) _interfaceStub.SetLastWriteTimeUtc(path, lastWriteTimeUtc); else Directory.SetLastWriteTimeUtc(path, lastWriteTimeUtc);
        }
    }
}
