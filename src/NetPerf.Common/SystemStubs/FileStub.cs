/*
 * Gives file operations a single switch point: each public method hands its arguments to an
 * IFileStub held in a private static field when that field is set, and otherwise calls the
 * matching System.IO.File method. The field is read on every call, so a file written through the
 * interface is not visible to File and the reverse, and a change to the field between two calls
 * splits one sequence of reads and writes across two stores. Methods that return a FileStream,
 * StreamWriter or StreamReader pass an open stream to the caller, who must dispose it. The
 * arguments reach File unchanged except in the WriteAllLines overloads taking IEnumerable<string>,
 * which turn the sequence into an array first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Security.AccessControl;
using System.Text;
using NetPerf.Common.SystemStubs;

namespace System.IO {
    public static class FileStub {

        #region Private members

        /// <summary>
        /// Null selects the real File class; any other value receives every call in place of File.
        /// It is read anew on each call and is never cached.
        /// </summary>
        private static IFileStub _interfaceStub = null;

        #endregion

        #region Public members

        [SecuritySafeCritical]
        public static void AppendAllText(string path, string contents) {
            if ( _interfaceStub != null ) {
                _interfaceStub.AppendAllText(path, contents);
            }
            else {
                // The real call creates the file when it is missing, appends to it otherwise, and
                // closes it before returning.
                File.AppendAllText(path, contents);
            }
        }

        [SecuritySafeCritical]
        public static void AppendAllText(string path, string contents, Encoding encoding) {
            if ( _interfaceStub != null ) {
                _interfaceStub.AppendAllText(path, contents, encoding);
            }
            else {
                File.AppendAllText(path, contents, encoding);
            }
        }

        [SecuritySafeCritical]
        public static StreamWriter AppendText(string path) {
            // Text written through the returned writer may stay in its buffer until the writer is
            // flushed or disposed, so dropping it without Dispose can lose the tail of the output.
            return ( _interfaceStub != null ) ? _interfaceStub.AppendText(path) : File.AppendText(path);
        }

        public static void Copy(string sourceFileName, string destFileName) {
            if ( _interfaceStub != null ) {
                _interfaceStub.Copy(sourceFileName, destFileName);
            }
            else {
                // Without the overwrite flag, the real call throws IOException when the
                // destination already exists.
                File.Copy(sourceFileName, destFileName);
            }
        }

        public static void Copy(string sourceFileName, string destFileName, bool overwrite) {
            if ( _interfaceStub != null ) {
                _interfaceStub.Copy(sourceFileName, destFileName, overwrite);
            }
            else {
                // With overwrite true an existing destination is replaced; with false this behaves
                // like the two-argument overload.
                File.Copy(sourceFileName, destFileName, overwrite);
            }
        }

        [SecuritySafeCritical]
        public static FileStream Create(string path) {
            // The real call creates the file or cuts an existing one to zero length, and returns
            // it open for reading and writing.
            return ( _interfaceStub != null ) ? _interfaceStub.Create(path) : File.Create(path);
        }

        [SecuritySafeCritical]
        public static FileStream Create(string path, int bufferSize) {
            return ( _interfaceStub != null ) ? _interfaceStub.Create(path, bufferSize) : File.Create(path, bufferSize);
        }

        [SecuritySafeCritical]
        public static FileStream Create(string path, int bufferSize, FileOptions options) {
            return ( _interfaceStub != null ) ? _interfaceStub.Create(path, bufferSize, options) : File.Create(path, bufferSize, options);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "The stream returned is the responsibility of the caller")]
        public static FileStream Create(string path, int bufferSize, FileOptions options, FileSecurity fileSecurity) {
            // fileSecurity is the access control list the new file is created with, so the file
            // never exists on disk with default permissions first.
            return ( _interfaceStub != null ) ? _interfaceStub.Create(path, bufferSize, options, fileSecurity) : File.Create(path, bufferSize, options, fileSecurity);
        }

        [SecuritySafeCritical]
        public static StreamWriter CreateText(string path) {
            return ( _interfaceStub != null ) ? _interfaceStub.CreateText(path) : File.CreateText(path);
        }

        [SecuritySafeCritical]
        public static void Decrypt(string path) {
            if ( _interfaceStub != null ) {
                _interfaceStub.Decrypt(path);
            }
            else {
                // Reverses Encrypt for the current account; both real calls need a file system
                // that supports file encryption and throw on one that does not.
                File.Decrypt(path);
            }
        }

        [SecuritySafeCritical]
        public static void Delete(string path) {
            if ( _interfaceStub != null ) {
                _interfaceStub.Delete(path);
            }
            else {
                // The real call does not throw when the file is missing, but it does throw when
                // the directory part of the path does not exist.
                File.Delete(path);
            }
        }

        [SecuritySafeCritical]
        public static void Encrypt(string path) {
            if ( _interfaceStub != null ) {
                _interfaceStub.Encrypt(path);
            }
            else {
                File.Encrypt(path);
            }
        }

        [SecuritySafeCritical]
        public static bool Exists(string path) {
            // The real call returns false instead of throwing for a null, empty or invalid path
            // and when access is denied, so false does not prove the file is absent, and true can
            // be stale by the time the next call runs.
            return ( _interfaceStub != null ) ? _interfaceStub.Exists(path) : File.Exists(path);
        }

        public static FileSecurity GetAccessControl(string path) {
            return ( _interfaceStub != null ) ? _interfaceStub.GetAccessControl(path) : File.GetAccessControl(path);
        }

        public static FileSecurity GetAccessControl(string path, AccessControlSections includeSections) {
            return ( _interfaceStub != null ) ? _interfaceStub.GetAccessControl(path, includeSections) : File.GetAccessControl(path, includeSections);
        }

        [SecuritySafeCritical]
        public static FileAttributes GetAttributes(string path) {
            return ( _interfaceStub != null ) ? _interfaceStub.GetAttributes(path) : File.GetAttributes(path);
        }

        [SecuritySafeCritical]
        public static DateTime GetCreationTime(string path) {
            // The non-Utc getters convert to local time, so a daylight-saving change between two
            // readings can shift them by an hour; compare times using the Utc variants.
            return ( _interfaceStub != null ) ? _interfaceStub.GetCreationTime(path) : File.GetCreationTime(path);
        }

        [SecuritySafeCritical]
        public static DateTime GetCreationTimeUtc(string path) {
            return ( _interfaceStub != null ) ? _interfaceStub.GetCreationTimeUtc(path) : File.GetCreationTimeUtc(path);
        }

        [SecuritySafeCritical]
        public static DateTime GetLastAccessTime(string path) {
            return ( _interfaceStub != null ) ? _interfaceStub.GetLastAccessTime(path) : File.GetLastAccessTime(path);
        }

        [SecuritySafeCritical]
        public static DateTime GetLastAccessTimeUtc(string path) {
            return ( _interfaceStub != null ) ? _interfaceStub.GetLastAccessTimeUtc(path) : File.GetLastAccessTimeUtc(path);
        }

        [SecuritySafeCritical]
        public static DateTime GetLastWriteTime(string path) {
            return ( _interfaceStub != null ) ? _interfaceStub.GetLastWriteTime(path) : File.GetLastWriteTime(path);
        }

        [SecuritySafeCritical]
        public static DateTime GetLastWriteTimeUtc(string path) {
            return ( _interfaceStub != null ) ? _interfaceStub.GetLastWriteTimeUtc(path) : File.GetLastWriteTimeUtc(path);
        }

        [SecuritySafeCritical]
        public static void Move(string sourceFileName, string destFileName) {
            if ( _interfaceStub != null ) {
                _interfaceStub.Move(sourceFileName, destFileName);
            }
            else {
                // The real call throws IOException when the destination already exists; it does
                // not overwrite.
                File.Move(sourceFileName, destFileName);
            }
        }

        [SecuritySafeCritical]
        public static FileStream Open(string path, FileMode mode) {
            // FileMode alone decides whether the file is created, opened or truncated; this
            // overload opens the file without sharing, so other opens of it fail until the stream
            // is disposed.
            return ( _interfaceStub != null ) ? _interfaceStub.Open(path, mode) : File.Open(path, mode);
        }

        [SecuritySafeCritical]
        public static FileStream Open(string path, FileMode mode, FileAccess access) {
            return ( _interfaceStub != null ) ? _interfaceStub.Open(path, mode, access) : File.Open(path, mode, access);
        }

        [SecuritySafeCritical]
        public static FileStream Open(string path, FileMode mode, FileAccess access, FileShare share) {
            return ( _interfaceStub != null ) ? _interfaceStub.Open(path, mode, access, share) : File.Open(path, mode, access, share);
        }

        [SecuritySafeCritical]
        public static FileStream OpenRead(string path) {
            // Opens the file read-only while still letting other readers open it.
            return ( _interfaceStub != null ) ? _interfaceStub.OpenRead(path) : File.OpenRead(path);
        }

        [SecuritySafeCritical]
        public static StreamReader OpenText(string path) {
            return ( _interfaceStub != null ) ? _interfaceStub.OpenText(path) : File.OpenText(path);
        }

        [SecuritySafeCritical]
        public static FileStream OpenWrite(string path) {
            // The real call opens or creates the file without truncating it: writing 4 bytes into
            // an existing 10-byte file leaves it 10 bytes long, with the last 6 old bytes still in
            // place.
            return ( _interfaceStub != null ) ? _interfaceStub.OpenWrite(path) : File.OpenWrite(path);
        }

        [SecuritySafeCritical]
        public static byte[] ReadAllBytes(string path) {
            // Loads the whole file into one array, so memory use grows with the file's size.
            return ( _interfaceStub != null ) ? _interfaceStub.ReadAllBytes(path) : File.ReadAllBytes(path);
        }

        [SecuritySafeCritical]
        public static string[] ReadAllLines(string path) {
            // Lines are split on \r\n, \n or \r, and the line breaks are not part of the returned
            // strings.
            return ( _interfaceStub != null ) ? _interfaceStub.ReadAllLines(path) : File.ReadAllLines(path);
        }

        [SecuritySafeCritical]
        public static string[] ReadAllLines(string path, Encoding encoding) {
            return ( _interfaceStub != null ) ? _interfaceStub.ReadAllLines(path, encoding) : File.ReadAllLines(path, encoding);
        }

        [SecuritySafeCritical]
        public static string ReadAllText(string path) {
            // Without an encoding, the real call detects the encoding from a byte order mark and
            // otherwise reads the file as UTF-8.
            return ( _interfaceStub != null ) ? _interfaceStub.ReadAllText(path) : File.ReadAllText(path);
        }

        [SecuritySafeCritical]
        public static string ReadAllText(string path, Encoding encoding) {
            return ( _interfaceStub != null ) ? _interfaceStub.ReadAllText(path, encoding) : File.ReadAllText(path, encoding);
        }

        public static void Replace(string sourceFileName, string destinationFileName, string destinationBackupFileName) {
            if ( _interfaceStub != null ) {
                _interfaceStub.Replace(sourceFileName, destinationFileName, destinationBackupFileName);
            }
            else {
                // The destination must already exist; its old content goes to
                // destinationBackupFileName, and passing null for that name skips the backup.
                File.Replace(sourceFileName, destinationFileName, destinationBackupFileName);
            }
        }

        [SecuritySafeCritical]
        public static void Replace(string sourceFileName, string destinationFileName, string destinationBackupFileName, bool ignoreMetadataErrors) {
            if ( _interfaceStub != null ) {
                _interfaceStub.Replace(sourceFileName, destinationFileName, destinationBackupFileName, ignoreMetadataErrors);
            }
            else {
                // With ignoreMetadataErrors true, the replace goes ahead even when the
                // destination's attributes or access rules cannot be carried over to the new file.
                File.Replace(sourceFileName, destinationFileName, destinationBackupFileName, ignoreMetadataErrors);
            }
        }

        [SecuritySafeCritical]
        public static void SetAccessControl(string path, FileSecurity fileSecurity) {
            if ( _interfaceStub != null ) {
                _interfaceStub.SetAccessControl(path, fileSecurity);
            }
            else {
                // The given FileSecurity replaces the file's current access rules instead of being
                // added to them.
                File.SetAccessControl(path, fileSecurity);
            }
        }

        [SecuritySafeCritical]
        public static void SetAttributes(string path, FileAttributes fileAttributes) {
            if ( _interfaceStub != null ) {
                _interfaceStub.SetAttributes(path, fileAttributes);
            }
            else {
                File.SetAttributes(path, fileAttributes);
            }
        }

        public static void SetCreationTime(string path, DateTime creationTime) {
            if ( _interfaceStub != null ) {
                _interfaceStub.SetCreationTime(path, creationTime);
            }
            else {
                // The time is treated as local time; the Utc setters take the same instant without
                // the time-zone conversion.
                File.SetCreationTime(path, creationTime);
            }
        }

        [SecuritySafeCritical]
        public static void SetCreationTimeUtc(string path, DateTime creationTimeUtc) {
            if ( _interfaceStub != null ) {
                _interfaceStub.SetCreationTimeUtc(path, creationTimeUtc);
            }
            else {
                File.SetCreationTimeUtc(path, creationTimeUtc);
            }
        }

        public static void SetLastAccessTime(string path, DateTime lastAccessTime) {
            if ( _interfaceStub != null ) {
                _interfaceStub.SetLastAccessTime(path, lastAccessTime);
            }
            else {
                File.SetLastAccessTime(path, lastAccessTime);
            }
        }

        [SecuritySafeCritical]
        public static void SetLastAccessTimeUtc(string path, DateTime lastAccessTimeUtc) {
            if ( _interfaceStub != null ) {
                _interfaceStub.SetLastAccessTimeUtc(path, lastAccessTimeUtc);
            }
            else {
                File.SetLastAccessTimeUtc(path, lastAccessTimeUtc);
            }
        }

        public static void SetLastWriteTime(string path, DateTime lastWriteTime) {
            if ( _interfaceStub != null ) {
                _interfaceStub.SetLastWriteTime(path, lastWriteTime);
            }
            else {
                File.SetLastWriteTime(path, lastWriteTime);
            }
        }
        
        [SecuritySafeCritical]
        public static void SetLastWriteTimeUtc(string path, DateTime lastWriteTimeUtc) {
            if ( _interfaceStub != null ) {
                _interfaceStub.SetLastWriteTimeUtc(path, lastWriteTimeUtc);
            }
            else {
                File.SetLastWriteTimeUtc(path, lastWriteTimeUtc);
            }
        }

        [SecuritySafeCritical]
        public static void WriteAllBytes(string path, byte[] bytes) {
            if ( _interfaceStub != null ) {
                _interfaceStub.WriteAllBytes(path, bytes);
            }
            else {
                // The real call creates the file or overwrites it completely with the given bytes.
                File.WriteAllBytes(path, bytes);
            }
        }

        [SecuritySafeCritical]
        public static void WriteAllLines(string path, IEnumerable<string> contents) {
            if ( _interfaceStub != null ) {
                // The interface receives the sequence as it is and decides itself when to
                // enumerate it; the File branch below copies it first.
                _interfaceStub.WriteAllLines(path, contents);
            }
            else {
                // ToArray enumerates the whole sequence before File opens anything, so an
                // exception thrown while enumerating leaves any existing file untouched, and null
                // contents throws ArgumentNullException from ToArray before File is reached. A
                // string[] argument binds to the more specific string[] overload instead of this
                // one.
                File.WriteAllLines(path, contents.ToArray());
            }
        }

        [SecuritySafeCritical]
        public static void WriteAllLines(string path, string[] contents) {
            if ( _interfaceStub != null ) {
                _interfaceStub.WriteAllLines(path, contents);
            }
            else {
                // Each element is written followed by a line break, the last one included: { "a",
                // "b" } becomes "a\r\nb\r\n" on Windows.
                File.WriteAllLines(path, contents);
            }
        }

        [SecuritySafeCritical]
        public static void WriteAllLines(string path, IEnumerable<string> contents, Encoding encoding) {
            if ( _interfaceStub != null ) {
                _interfaceStub.WriteAllLines(path, contents, encoding);
            }
            else {
                // Same ToArray step as the overload without encoding, so enumeration errors and
                // null contents surface before the file is touched.
                File.WriteAllLines(path, contents.ToArray(), encoding);
            }
        }

        [SecuritySafeCritical]
        public static void WriteAllLines(string path, string[] contents, Encoding encoding) {
            if ( _interfaceStub != null ) {
                _interfaceStub.WriteAllLines(path, contents, encoding);
            }
            else {
                // The encoding's preamble is written first, so Encoding.UTF8 puts a byte order
                // mark at the start of the file, which the overloads without an encoding do not.
                File.WriteAllLines(path, contents, encoding);
            }
        }

        [SecuritySafeCritical]
        public static void WriteAllText(string path, string contents) {
            if ( _interfaceStub != null ) {
                _interfaceStub.WriteAllText(path, contents);
            }
            else {
                // The real call replaces any existing content and writes UTF-8 without a byte
                // order mark.
                File.WriteAllText(path, contents);
            }
        }

        [SecuritySafeCritical]
        public static void WriteAllText(string path, string contents, Encoding encoding) {
            if ( _interfaceStub != null ) {
                _interfaceStub.WriteAllText(path, contents, encoding);
            }
            else {
                // The encoding's preamble, if it has one, is written before the text.
                File.WriteAllText(path, contents, encoding);
            }
        }

        #endregion
    }
}
