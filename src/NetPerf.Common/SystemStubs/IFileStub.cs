/*
 * Mirrors the static methods of System.IO.File as instance methods with the same signatures, so
 * code that reads, writes, copies or inspects files can run against a test double without touching
 * the disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;
using System.Text;

namespace NetPerf.Common.SystemStubs
{
    /// <summary>
    /// The members of <see cref="System.IO.File"/> that the stub class hands on to, so that a test can replace them.
    /// </summary>
    [MockForClass(typeof(System.IO.File))]
    public interface IFileStub
    {
        /// <summary>
        /// AppendAllText creates the file when it doesn't exist yet.
        /// </summary>
        void AppendAllText(string path, string contents);
        void AppendAllText(string path, string contents, Encoding encoding);
        StreamWriter AppendText(string path);
        /// <summary>
        /// Without overwrite, or with overwrite false, Copy fails when the destination file already
        /// exists.
        /// </summary>
        void Copy(string sourceFileName, string destFileName);
        void Copy(string sourceFileName, string destFileName, bool overwrite);
        /// <summary>
        /// Create truncates any existing file and returns an open stream, which the caller must
        /// dispose.
        /// </summary>
        FileStream Create(string path);
        FileStream Create(string path, int bufferSize);
        FileStream Create(string path, int bufferSize, FileOptions options);
        FileStream Create(string path, int bufferSize, FileOptions options, FileSecurity fileSecurity);
        StreamWriter CreateText(string path);
        void Decrypt(string path);
        /// <summary>
        /// Delete doesn't throw when the file is missing, provided its folder exists.
        /// </summary>
        void Delete(string path);
        void Encrypt(string path);
        /// <summary>
        /// Exists returns false for null, for invalid paths, for folders and when permission is
        /// missing, so false doesn't prove the file is absent.
        /// </summary>
        bool Exists(string path);
        FileSecurity GetAccessControl(string path);
        FileSecurity GetAccessControl(string path, AccessControlSections includeSections);
        FileAttributes GetAttributes(string path);
        DateTime GetCreationTime(string path);
        DateTime GetCreationTimeUtc(string path);
        DateTime GetLastAccessTime(string path);
        DateTime GetLastAccessTimeUtc(string path);
        DateTime GetLastWriteTime(string path);
        DateTime GetLastWriteTimeUtc(string path);
        /// <summary>
        /// Move fails when the destination already exists.
        /// </summary>
        void Move(string sourceFileName, string destFileName);
        /// <summary>
        /// FileMode decides whether the file must exist, is created or is truncated. The overloads
        /// with access and share narrow what this and other openers may do.
        /// </summary>
        FileStream Open(string path, FileMode mode);
        FileStream Open(string path, FileMode mode, FileAccess access);
        FileStream Open(string path, FileMode mode, FileAccess access, FileShare share);
        FileStream OpenRead(string path);
        StreamReader OpenText(string path);
        FileStream OpenWrite(string path);
        /// <summary>
        /// The ReadAll methods load the whole file into memory in a single call.
        /// </summary>
        byte[] ReadAllBytes(string path);
        string[] ReadAllLines(string path);
        string[] ReadAllLines(string path, Encoding encoding);
        string ReadAllText(string path);
        string ReadAllText(string path, Encoding encoding);
        /// <summary>
        /// Replace needs both the source and the destination to exist. A null backup name keeps no
        /// backup copy.
        /// </summary>
        void Replace(string sourceFileName, string destinationFileName, string destinationBackupFileName);
        void Replace(string sourceFileName, string destinationFileName, string destinationBackupFileName, bool ignoreMetadataErrors);
        void SetAccessControl(string path, FileSecurity fileSecurity);
        void SetAttributes(string path, FileAttributes fileAttributes);
        void SetCreationTime(string path, DateTime creationTime);
        void SetCreationTimeUtc(string path, DateTime creationTimeUtc);
        void SetLastAccessTime(string path, DateTime lastAccessTime);
        void SetLastAccessTimeUtc(string path, DateTime lastAccessTimeUtc);
        void SetLastWriteTime(string path, DateTime lastWriteTime);
        void SetLastWriteTimeUtc(string path, DateTime lastWriteTimeUtc);
        void WriteAllBytes(string path, byte[] bytes);
        void WriteAllLines(string path, IEnumerable<string> contents);
        void WriteAllLines(string path, string[] contents);
        void WriteAllLines(string path, IEnumerable<string> contents, Encoding encoding);
        void WriteAllLines(string path, string[] contents, Encoding encoding);
        /// <summary>
        /// WriteAllText replaces any existing content. Without an encoding, it writes UTF-8 with no
        /// byte order mark.
        /// </summary>
        void WriteAllText(string path, string contents);
        void WriteAllText(string path, string contents, Encoding encoding);
    }
}
