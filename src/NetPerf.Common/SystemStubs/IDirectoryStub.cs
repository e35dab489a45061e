/*
 * Mirrors the static methods of System.IO.Directory as instance methods with the same signatures,
 * so folder handling can be exercised against an in-memory double instead of the disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;

namespace NetPerf.Common.SystemStubs
{
    /// <summary>
    /// The members of <see cref="System.IO.Directory"/> that the stub class hands on to, so that a test can replace them.
    /// </summary>
    [MockForClass(typeof(System.IO.Directory))]
    public interface IDirectoryStub
    {
        /// <summary>
        /// CreateDirectory also creates any missing parent folders, and it doesn't fail when the
        /// folder already exists.
        /// </summary>
        DirectoryInfo CreateDirectory(string path);
        DirectoryInfo CreateDirectory(string path, DirectorySecurity directorySecurity);
        void Delete(string path);
        /// <summary>
        /// Delete with only a path fails with IOException on a folder that isn't empty. Passing
        /// recursive as true removes the folder's contents as well.
        /// </summary>
        void Delete(string path, bool recursive);
        /// <summary>
        /// Exists returns false instead of throwing for null, an invalid path or missing
        /// permission, so false doesn't prove that the folder is absent.
        /// </summary>
        bool Exists(string path);
        DirectorySecurity GetAccessControl(string path);
        DirectorySecurity GetAccessControl(string path, AccessControlSections includeSections);
        DateTime GetCreationTime(string path);
        DateTime GetCreationTimeUtc(string path);
        string GetCurrentDirectory();
        string[] GetDirectories(string path);
        string[] GetDirectories(string path, string searchPattern);
        /// <summary>
        /// SearchOption.AllDirectories walks the whole subtree, while TopDirectoryOnly looks only
        /// in the given folder.
        /// </summary>
        string[] GetDirectories(string path, string searchPattern, SearchOption searchOption);
        string GetDirectoryRoot(string path);
        string[] GetFiles(string path);
        string[] GetFiles(string path, string searchPattern);
        string[] GetFiles(string path, string searchPattern, SearchOption searchOption);
        string[] GetFileSystemEntries(string path);
        string[] GetFileSystemEntries(string path, string searchPattern);
        DateTime GetLastAccessTime(string path);
        DateTime GetLastAccessTimeUtc(string path);
        DateTime GetLastWriteTime(string path);
        DateTime GetLastWriteTimeUtc(string path);
        string[] GetLogicalDrives();
        /// <summary>
        /// GetParent returns null for a root such as a drive.
        /// </summary>
        DirectoryInfo GetParent(string path);
        void Move(string sourceDirName, string destDirName);
        void SetAccessControl(string path, DirectorySecurity directorySecurity);
        void SetCreationTime(string path, DateTime creationTime);
        void SetCreationTimeUtc(string path, DateTime creationTimeUtc);
        /// <summary>
        /// The current directory is process-wide, so changing it through the real implementation
        /// affects every relative path in the process.
        /// </summary>
        void SetCurrentDirectory(string path);
        void SetLastAccessTime(string path, DateTime lastAccessTime);
        void SetLastAccessTimeUtc(string path, DateTime lastAccessTimeUtc);
        void SetLastWriteTime(string path, DateTime lastWriteTime);
        void SetLastWriteTimeUtc(string path, DateTime lastWriteTimeUtc);
    }
}
