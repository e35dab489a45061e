/*
 * Represents a directory path as a string wrapper that can be parsed, compared, combined and
 * rebased. Parse checks text through Path.GetFullPath before the private constructor stores it,
 * and every operation that returns a new path goes through Parse or that constructor. Relative
 * paths are resolved against the process current directory whenever an absolute form is needed. As
 * a result, Equals, DriveLetter and ToAbsolutePath can give different answers after
 * Environment.CurrentDirectory changes. Equality treats '.' and '..' segments structurally, and
 * MakeRelativeTo builds its result from separator-terminated '..' and folder-name segments.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace NetPerf.Common
{
    [Pure]
    [DebuggerDisplay("{FullPath}")]
    public sealed class DirectoryPath : ICloneable<DirectoryPath>, IEquatable<DirectoryPath>
    {
        /// <summary>
        /// Set only by the constructor through the private FullPath setter, and kept non-empty by
        /// the contracts.
        /// </summary>
        private string _fullPath;
        /// <summary>
        /// LocalDirectory and ParentDirectory end with the platform separator (".\" and "..\" on
        /// Windows), so MakeRelativeTo can concatenate them directly as path segments.
        /// </summary>
        public static readonly DirectoryPath LocalDirectory = new DirectoryPath("." + Path.DirectorySeparatorChar);
        public static readonly DirectoryPath ParentDirectory = new DirectoryPath(".." + Path.DirectorySeparatorChar);

        public static DirectoryPath CurrentDirectory
        {
            get
            {
                // Reads the process-wide current directory on every access, so the result follows
                // any later change to it.
                DirectoryPath result = Parse(Environment.CurrentDirectory);
                return result;
            }
        }

        public string DriveLetter
        {
            get
            {
                // Returns the whole root from Path.GetPathRoot, such as "C:\" for "C:\data", not a
                // single letter; a relative path borrows the current directory's root.
                string driveLetter = IsAbsolute ? Path.GetPathRoot(FullPath) : CurrentDirectory.DriveLetter;
                return driveLetter;
            }
        }

        public bool IsAbsolute
        {
            get
            {
                // Rooted forms such as "C:\x" and "\x" both count as absolute here.
                bool isAbsolute = Path.IsPathRooted(FullPath);
                return isAbsolute;
            }
        }

        public bool IsRelative
        {
            get
            {
                bool isRelative = !IsAbsolute;
                return isRelative;
            }
        }

        [XmlElement]
        public string FullPath
        {
            get
            {
                string result = _fullPath;
                Contract.Ensures(!String.IsNullOrEmpty(result));
                return result;
            }
            private set
            {
                Contract.Requires(!String.IsNullOrEmpty(value));
                _fullPath = value;
            }
        }

        /// <summary>
        /// Private, so outside code gets instances only through Parse, the explicit cast, Clone or
        /// the static fields; the constructor itself checks nothing beyond the contract.
        /// </summary>
        private DirectoryPath(string path)
        {
            Contract.Requires(!String.IsNullOrEmpty(path));
            FullPath = path;
            Contract.Ensures(!String.IsNullOrEmpty(FullPath));
        }

        [ContractInvariantMethod]
        private void ObjectInvariant()
        {
            Contract.Invariant(!String.IsNullOrEmpty(FullPath));
            Contract.Invariant(!String.IsNullOrEmpty(DriveLetter));
        }

        /// <summary>
        /// Lets a DirectoryPath be used wherever a string is expected, yielding FullPath unchanged.
        /// </summary>
        public static implicit operator string(DirectoryPath item)
        {
            Contract.Requires(item != null);
            string result = item.FullPath;
            Contract.Ensures(!String.IsNullOrEmpty(result));
            return result;
        }

        /// <summary>
        /// Explicit because Parse can throw for text that Path.GetFullPath rejects.
        /// </summary>
        public static explicit operator DirectoryPath(string dirPath)
        {
            Contract.Requires(!String.IsNullOrEmpty(dirPath));
            DirectoryPath result = Parse(dirPath);
            Contract.Ensures(result != null);
            return result;
        }

        public static bool operator ==(DirectoryPath left, DirectoryPath right)
        {
            bool result;

            // Two nulls are equal; otherwise the non-null side's Equals decides, and Equals
            // returns false for a null argument, so a path never equals null.
            if (ReferenceEquals(left, null) && ReferenceEquals(right, null))
                result = true;
            else if (!ReferenceEquals(left, null))
                result = left.Equals(right);
            else
                result = right.Equals(left);
            return result;
        }

        public static bool operator !=(DirectoryPath left, DirectoryPath right)
        {
            bool result;

            // Mirrors operator == case by case, so != is its exact negation, nulls included.
            if (ReferenceEquals(left, null) && ReferenceEquals(right, null))
                result = false;
            else
                result = !(ReferenceEquals(left, null) ? right.Equals(left) : left.Equals(right));
            return result;
        }

        /// <summary>
        /// Parses the fragment on its own first so an invalid fragment throws before combining,
        /// then parses the combined text; "C:\a" appended with "b" gives "C:\a\b".
        /// </summary>
        public DirectoryPath AppendDirectoryPath(string pathToAppend)
        {
            Contract.Requires(!String.IsNullOrEmpty(pathToAppend));
            DirectoryPath appending = Parse(pathToAppend);
            DirectoryPath newDirPath = Parse(Path.Combine(FullPath, appending.FullPath));
            Contract.Ensures(newDirPath != null);
            Contract.Ensures(!ReferenceEquals(this, newDirPath));
            Contract.Ensures(IsAbsolute == newDirPath.IsAbsolute);
            Contract.Ensures(IsRelative == newDirPath.IsRelative);
            Contract.Ensures(newDirPath.FullPath.StartsWith(FullPath));
            return newDirPath;
        }

        internal static bool AreOnSameDrive(DirectoryPath left, DirectoryPath right)
        {
            // Compares the roots reported by DriveLetter using IgnoreCaseEq; relative paths take
            // part through the current directory's root.
            bool sameDrive = left.DriveLetter.IgnoreCaseEq(right.DriveLetter);
            return sameDrive;
        }

        internal static bool AreOnSameDrive(DirectoryPath left, FilePath right)
        {
            // A file path is compared through the root of its parent directory.
            bool sameDrive = left.DriveLetter.IgnoreCaseEq(right.ParentDirectory.DriveLetter);
            return sameDrive;
        }

        public DirectoryPath Clone()
        {
            // Copies the stored string into a new instance without parsing it again.
            DirectoryPath clone = new DirectoryPath(FullPath);
            Contract.Ensures(clone != null);
            Contract.Ensures(!ReferenceEquals(this, clone));
            return clone;
        }

        object ICloneable.Clone()
        {
            object result = Clone();
            Contract.Ensures(result != null);
            Contract.Ensures(!ReferenceEquals(this, result));
            Contract.Ensures(result != null);
            return result;
        }

        public override bool Equals(object obj)
        {
            bool result;

            if (obj == null || !(obj is DirectoryPath))
                result = false;
            else
                result = Equals((DirectoryPath)obj);
            return result;
        }

        public bool Equals(DirectoryPath other)
        {
            bool result;

            // This goes through operator ==, which is true only for a null other, so a null other
            // ends here as false and a non-null one falls through.
            if (other == default(DirectoryPath))
                result = false;
            else if (ReferenceEquals(this, other))
                result = true;
            else
            {
                // Relative sides are resolved against the current directory, so a relative and an
                // absolute spelling of the same folder can compare equal.
                DirectoryPath cnThis = IsAbsolute ? this : ToAbsolutePath();
                DirectoryPath cnOther = other.IsAbsolute ? other : other.ToAbsolutePath();
                // Folds segments like a stack: '.' is skipped, '..' removes the last segment, and
                // any other name is appended. A '..' that would remove the first segment, the
                // root, throws instead. For example, "C:\a\.\b\..\c" becomes [C:, a, c].
                Func<List<string>, string, List<string>> process = (list, str) =>
                    {
                        if (str != ".")
                        {
                            if (str == "..")
                            {
                                if (list.Count < 2)
                                    throw new InvalidOperationException("DirectoryPath has too many parent directories ('..') in it.");
                                list.RemoveAt(list.Count - 1);
                            }
                            else
                                list.Add(str);
                        }
                        return list;
                    };
                // Splitting on both separator kinds and dropping empty entries means doubled or
                // trailing separators don't affect the comparison.
                char[] splits = new[] {Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar};

                // Get the path parts.
                string[] left = cnThis.FullPath.Split(splits, StringSplitOptions.RemoveEmptyEntries)
                    .Aggregate(new string[0].ToList(), process).ToArray();
                string[] right = cnOther.FullPath.Split(splits, StringSplitOptions.RemoveEmptyEntries)
                    .Aggregate(new string[0].ToList(), process).ToArray();

                // Compile them, and compare them.
                string leftString = string.Join(Path.DirectorySeparatorChar.ToString(), left);
                string rightString = string.Join(Path.DirectorySeparatorChar.ToString(), right);
                // Both sides were rejoined with the platform separator, so mixed separators
                // compare alike before IgnoreCaseEq decides.
                result = leftString.IgnoreCaseEq(rightString);
            }
            return result;
        }

        public override int GetHashCode()
        {
            // Hashes the Path.GetFullPath form with trailing separators trimmed, using
            // OrdinalIgnoreCase, so "C:\A\" and "c:\a" hash alike.
            int hashCode = StringComparer.OrdinalIgnoreCase.GetHashCode(Path.GetFullPath(FullPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
            return hashCode;
        }

        /// <summary>
        /// Returns this path relative to an absolute root. A relative path, or one whose root
        /// differs from newRootPath's, comes back unchanged as a new instance, and a path equal to
        /// the root gives LocalDirectory.
        /// </summary>
        public DirectoryPath MakeRelativeTo(DirectoryPath newRootPath)
        {
            Contract.Requires(newRootPath != null);
            Contract.Requires(!String.IsNullOrEmpty(newRootPath.FullPath));
            Contract.Requires(newRootPath.IsAbsolute, "Cannot rebase using a relative path.");
            DirectoryPath cnNewRoot = newRootPath;
            DirectoryPath rebased;

            if (IsRelative)
                rebased = new DirectoryPath(FullPath);
            else if (!AreOnSameDrive(this, newRootPath))
                rebased = new DirectoryPath(FullPath);
            else
            {
                // Strips both roots so only the folder names below them are compared; the root
                // never appears in the relative result.
                string dirPath = FullPath.Substring(Path.GetPathRoot(FullPath).Length);
                string newRoot = newRootPath.FullPath.Substring(Path.GetPathRoot(newRootPath.FullPath).Length);

                // These two are equal, up to the root path anyways, which don't need to be sent back to the caller.
                if (dirPath.IgnoreCaseEq(newRoot))
                    rebased = LocalDirectory;
                else
                {
                    char[] ch = new[] {Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar};
                    string[] dirPathSplit = dirPath.Split(ch, StringSplitOptions.RemoveEmptyEntries);
                    string[] newRootSplit = newRoot.Split(ch, StringSplitOptions.RemoveEmptyEntries);
                    int sameDirs = 0;

                    // Counts the leading segments the two paths share, compared with IgnoreCaseEq.
                    for (; sameDirs < dirPathSplit.Length && (sameDirs < newRootSplit.Length) && dirPathSplit[sameDirs].IgnoreCaseEq(newRootSplit[sameDirs]); sameDirs++)
                        ;

                    // This decrement and the Skip(sameDirs + 1) calls below cancel out, so both
                    // skips drop exactly the shared segments.
                    sameDirs--;

                    // Emits one '..' segment for each root segment past the shared prefix, or '.'
                    // when there are none. For example, "C:\a\b\c" against root "C:\a\d" shares
                    // one segment and yields "..\b\c\". Against root "C:\a" it yields ".\b\c\".
                    IEnumerable<string> numParents = newRootSplit.Skip(sameDirs + 1)
                                                                                      .Select(dir => ParentDirectory.FullPath)
                                                                                      .DefaultIfEmpty(LocalDirectory.FullPath);
                    IEnumerable<string> whatsRemaining = dirPathSplit.Skip(sameDirs + 1)
                                                                      .Select(dir => dir + Path.DirectorySeparatorChar);
                    IEnumerable<string> allDivisions = numParents.Concat(whatsRemaining);
                    rebased = Parse(string.Join("", allDivisions.ToArray()));
                }
            }
            Contract.Ensures(rebased != null);
            Contract.Ensures(!ReferenceEquals(this, rebased));
            Contract.Ensures((AreOnSameDrive(this, cnNewRoot) || IsRelative) && rebased.IsRelative || rebased.IsAbsolute);
            return rebased;
        }

        public static DirectoryPath Parse(string dirPath)
        {
            Contract.Requires(!String.IsNullOrEmpty(dirPath));
            Path.GetFullPath(dirPath); // This is required to make sure it's valid for insertion BEFORE we reach the constructor.
            DirectoryPath result = new DirectoryPath(dirPath);
            Contract.Ensures(result != null);
            return result;
        }

        public DirectoryPath ToAbsolutePath()
        {
            DirectoryPath result = ToAbsolutePath(CurrentDirectory);
            Contract.Ensures(result != null);
            Contract.Ensures(!ReferenceEquals(result, this));
            Contract.Ensures(result.IsAbsolute);
            return result;
        }

        public DirectoryPath ToAbsolutePath(DirectoryPath rootDirectory)
        {
            Contract.Requires(rootDirectory != null, "rootDirectory");
            Contract.Requires(rootDirectory.IsAbsolute, "Must be an absolute directory path");
            Contract.Requires(IsRelative,  "Cannot make a DirectoryPath absolute when it is already absolute.");
            // Drops '.' segments from both sides before combining, so ".\sub" under "C:\work"
            // becomes "C:\work\sub".
            string justCurrentDir = RemoveLocalDirectoryPaths(rootDirectory.FullPath);
            string justThisDir = RemoveLocalDirectoryPaths(FullPath);

            DirectoryPath result = Parse(Path.Combine(justCurrentDir, justThisDir));
            Contract.Ensures(result != null);
            Contract.Ensures(!ReferenceEquals(result, this));
            Contract.Ensures(result.IsAbsolute);
            return result;
        }

        private static string RemoveLocalDirectoryPaths(string path)
        {
            Contract.Requires(!String.IsNullOrEmpty(path));
            string[] parts = path.Split(new[] {Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar}, StringSplitOptions.RemoveEmptyEntries)
                                 .Where(p => p != ".")
                                 .ToArray();
            // A lone rooted part such as "C:" gets a backslash appended so it stays a root;
            // otherwise a leading separator in the input is kept, so "\a\.\b" gives "\a\b".
            string result = parts.Length == 1 && Path.IsPathRooted(parts[0])
                                ? parts[0] + @"\"
                                : (path[0] == Path.DirectorySeparatorChar ? path.Substring(0, 1) : "") + string.Join(Path.DirectorySeparatorChar.ToString(), parts);
            Contract.Ensures(result != null);
            return result;
        }

        public override string ToString()
        {
            string result = FullPath;
            Contract.Ensures(!string.IsNullOrEmpty(result));
            Contract.Ensures(result != null);
            return result;
        }

        public static ErrorTuple<DirectoryPath> TryParse(string potentialDirPath)
        {
            ErrorTuple<DirectoryPath> result;

            // Reports failure as an error tuple instead of throwing. Input that IsNullOrWhitespace
            // rejects gets one message, and any exception from Parse, including the
            // Path.GetFullPath check, gets a message quoting the input.
            if (potentialDirPath.IsNullOrWhitespace())
                result = new ErrorTuple<DirectoryPath>("The potential directory path was empty.");
            else
            {
                try { result = ErrorTuple.Create(Parse(potentialDirPath)); }
                catch { result = new ErrorTuple<DirectoryPath>("The path '{0}' is not a legal directory path.", potentialDirPath); }
            }
            Contract.Ensures(result != null);
            return result;
        }
    }
}
