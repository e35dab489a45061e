using System;

namespace NetPerf.Common.SystemStubs
{
    /// <summary>
    /// The members of <see cref="System.IO.Path"/> that the stub class hands on to, so that a test can replace them.
    /// </summary>
    [MockForClass(typeof(System.IO.Path))]
    public interface IPathStub
    {
        char AltDirectorySeparatorChar { get; }
        char DirectorySeparatorChar { get; }
        char[] InvalidPathChars { get; }
        char PathSeparator { get; }
        char VolumeSeparatorChar { get; }
        string ChangeExtension(string path, string extension);
        /// <summary>
        /// When path2 is rooted, Path.Combine returns path2 and drops path1.
        /// </summary>
        string Combine(string path1, string path2);
        string GetDirectoryName(string path);
        string GetExtension(string path);
        string GetFileName(string path);
        string GetFileNameWithoutExtension(string path);
        string GetFullPath(string path);
        char[] GetInvalidFileNameChars();
        char[] GetInvalidPathChars();
        string GetPathRoot(string path);
        string GetRandomFileName();
        /// <summary>
        /// GetTempFileName creates an empty file on disk, whereas GetRandomFileName only makes up a
        /// name.
        /// </summary>
        string GetTempFileName();
        string GetTempPath();
        bool HasExtension(string path);
        bool IsPathRooted(string path);
    }
}
