/*
 * Represents a file as a file name plus a parent DirectoryPath. The full path is combined from
 * those two once, in the private constructor. Parse and TryParse split a string into the two
 * parts. Every transformation, such as changing the extension or making the path relative or
 * absolute, builds a new instance through that constructor and leaves the original unchanged.
 * Equality compares the file name through IgnoreCaseEq, then the parents through
 * DirectoryPath.Equals; GetHashCode combines the same two parts.
 */
namespace NetPerf.Common
{
    using System;
    using System.Diagnostics;
    using System.Diagnostics.Contracts;
    using System.IO;
    using System.Xml.Serialization;

    [PureAttribute]
    [DebuggerDisplay(@"{FullPath}")]
    [ContractVerification(true)]
    public sealed class FilePath
      : ICloneable<FilePath>,
        ICloneable,
        IEquatable<FilePath>
    {
        /// <summary>
        /// The three fields are assigned only inside the constructor, through the private setters,
        /// so _fullPath always matches the other two.
        /// </summary>
        string _filename;
        string _fullPath;
        DirectoryPath _parentDir;

        public string Extension
        {
            get
            {
                // Includes the leading dot: "run.xml" gives ".xml", and "README" gives "".
                return Path.GetExtension(FileName) ?? String.Empty;
            }
        }
        public string FileName
        {
            get
            {
                Contract.Ensures(!String.IsNullOrEmpty(Contract.Result<string>()));
                return _filename;
            }
            private set
            {
                Contract.Requires(!String.IsNullOrEmpty(value));
                _filename = value;
            }
        }
        public string FileNameWithoutExtension
        {
            get
            {
                // Only the last extension is removed: "a.b.txt" gives "a.b".
                return Path.GetFileNameWithoutExtension(FileName) ?? String.Empty;
            }
        }
        [XmlElement]
        public string FullPath
        {
            get
            {
                Contract.Ensures(!String.IsNullOrEmpty(Contract.Result<string>()));
                return _fullPath;
            }
            private set
            {
                Contract.Requires(!String.IsNullOrEmpty(value));
                _fullPath = value;
            }
        }
        public bool IsAbsolute
        {
            get
            {
                return ParentDirectory.IsAbsolute;
            }
        }
        public bool IsRelative
        {
            get
            {
                return ParentDirectory.IsRelative;
            }
        }
        public DirectoryPath ParentDirectory
        {
            get
            {
                Contract.Ensures(Contract.Result<DirectoryPath>() != null);
                return _parentDir;
            }
            private set
            {
                Contract.Requires(value != null);
                _parentDir = value;
            }
        }

        public static implicit operator string(FilePath item)
        {
            Contract.Requires(item != null);
            Contract.Requires(!String.IsNullOrEmpty(item.FullPath));
            Contract.Ensures(!String.IsNullOrEmpty(Contract.Result<string>()));

            return item.FullPath;
        }
        public static bool operator ==(FilePath left, FilePath right)
        {
            // Both null is true. Otherwise Equals is called on whichever side is non-null, and
            // Equals returns false for a null argument.
            return (ReferenceEquals(left, null) && ReferenceEquals(right, null)) ||
                   (!ReferenceEquals(left, null) ? left.Equals(right) : right.Equals(left));
        }
        public static bool operator !=(FilePath left, FilePath right)
        {
            return !((ReferenceEquals(left, null) && ReferenceEquals(right, null)) ||
                     (ReferenceEquals(left, null) ? right.Equals(left) : left.Equals(right)));
        }

        public FilePath ChangeExtension(string newExtension)
        {
            Contract.Requires(!String.IsNullOrEmpty(newExtension));
            Contract.Ensures(Contract.Result<FilePath>() != null);
            Contract.Ensures(!ReferenceEquals(this, Contract.Result<FilePath>()));

            // Path.ChangeExtension accepts the extension with or without a dot: "a.txt" with "xml"
            // or ".xml" gives "a.xml".
            return new FilePath(fileName: Path.ChangeExtension(FileName, newExtension), 
                                parentDir: ParentDirectory.Clone());
        }
        public FilePath ChangeFileNameWithoutExtension(string newFileName)
        {
            Contract.Requires(!String.IsNullOrEmpty(newFileName));
            Contract.Ensures(Contract.Result<FilePath>() != null);
            Contract.Ensures(!ReferenceEquals(this, Contract.Result<FilePath>()));

            // Extension keeps its dot, so "data.csv" renamed to "out" gives "out.csv"; a file with
            // no extension stays without one.
            var extension = Extension;
            return new FilePath(newFileName + extension, 
                                ParentDirectory.Clone());
        }
        public FilePath ChangeParentDirectory(DirectoryPath newParentDirectory)
        {
            Contract.Requires(newParentDirectory != null);
            Contract.Ensures(Contract.Result<FilePath>() != null);
            Contract.Ensures(!ReferenceEquals(this, Contract.Result<FilePath>()));

            // Unlike the other transformations, the caller's DirectoryPath object is passed
            // through as given, not cloned.
            return new FilePath(fileName: FileName, 
                                parentDir: newParentDirectory);
        }
        public FilePath Clone()
        {
            Contract.Ensures(Contract.Result<FilePath>() != null);
            Contract.Ensures(!ReferenceEquals(this, Contract.Result<FilePath>()));

            return new FilePath(fileName: FileName, 
                                parentDir: ParentDirectory.Clone());
        }
        object ICloneable.Clone()
        {
            Contract.Ensures(Contract.Result<object>() != null);
            Contract.Ensures(!ReferenceEquals(this, Contract.Result<object>()));
            Contract.Ensures(Contract.Result<object>() != null);

            return Clone();
        }
        public override bool Equals(object obj)
        {
            return obj is FilePath ? Equals((FilePath)obj) : false;
        }
        public bool Equals(FilePath other)
        {
            // Here, other == null runs operator ==, which calls other.Equals(null). That inner
            // call's own check reaches the both-null case and returns false, so the recursion
            // stops there. When the file names match, the result rests on the parent directories
            // comparing equal.
            return (other == null) ? false :
                   (ReferenceEquals(this, other)) ? true :
                    (FileName.IgnoreCaseEq(other.FileName)) ? ParentDirectory.Equals(other.ParentDirectory) :
                       false;
        }
        /// <summary>
        /// The only constructor, private, so every instance comes from Parse or a transformation.
        /// FileName and ParentDirectory must be set before FullPath, which reads them.
        /// </summary>
        FilePath(string fileName, DirectoryPath parentDir)
        {
            Contract.Requires(!String.IsNullOrEmpty(fileName));
            Contract.Requires(parentDir != null);
            Contract.Requires(!String.IsNullOrEmpty(parentDir.FullPath));
            Contract.Ensures(!String.IsNullOrEmpty(FileName));
            Contract.Ensures(ParentDirectory != null);
            Contract.Ensures(!String.IsNullOrEmpty(FullPath));

            FileName = fileName;
            ParentDirectory = parentDir;
            // For example, a parent of "C:\logs" and the file "run.xml" give "C:\logs\run.xml".
            FullPath = Path.Combine(ParentDirectory.FullPath, FileName);
        }
        public override int GetHashCode()
        {
            // The file name is hashed with OrdinalIgnoreCase, so names that differ only in letter
            // case hash alike. The XOR also depends on DirectoryPath hashing equal parents alike.
            return StringComparer.OrdinalIgnoreCase.GetHashCode(FileName) ^ ParentDirectory.GetHashCode();
        }
        public FilePath MakeRelativeTo(DirectoryPath newRootPath)
        {
            Contract.Requires(newRootPath != null);
            Contract.Ensures(Contract.Result<FilePath>() != null);
            Contract.Ensures(!ReferenceEquals(this, Contract.Result<FilePath>()));

            return new FilePath(fileName: FileName, 
                                parentDir: ParentDirectory.MakeRelativeTo(newRootPath));
        }
        public static FilePath Parse(string initialFilePath)
        {
            Contract.Requires(!initialFilePath.IsNullOrWhitespace());
            Contract.Ensures(Contract.Result<FilePath>() != null);

            // GetFileName takes the text after the last separator, so "logs\run.xml" gives
            // "run.xml", and "logs\" gives "" and throws.
            var fileName = Path.GetFileName(initialFilePath);
            if(String.IsNullOrEmpty(fileName))
                throw new ArgumentOutOfRangeException("initialFilePath", "The path information '" + initialFilePath + "' is missing a filename.");
            var parentDirName = Path.GetDirectoryName(initialFilePath);
            // A bare name such as "run.xml" has an empty directory part and is placed in
            // DirectoryPath.LocalDirectory.
            var parentDir = (String.IsNullOrEmpty(parentDirName))
                                ? DirectoryPath.LocalDirectory
                                : DirectoryPath.Parse(parentDirName);

            return new FilePath(fileName, parentDir);
        }
        public FilePath ToAbsolutePath()
        {
            Contract.Ensures(Contract.Result<FilePath>() != null);
            Contract.Ensures(!ReferenceEquals(this, Contract.Result<FilePath>()));

            return new FilePath(fileName: FileName, 
                                parentDir: ParentDirectory.ToAbsolutePath());
        }
        public FilePath ToAbsolutePath(DirectoryPath rootDirectory)
        {
            Contract.Requires(rootDirectory != null);
            Contract.Ensures(Contract.Result<FilePath>() != null);
            Contract.Ensures(!ReferenceEquals(this, Contract.Result<FilePath>()));

            return new FilePath(fileName: FileName, 
                                parentDir: ParentDirectory.ToAbsolutePath(rootDirectory));
        }
        public override string ToString()
        {
            Contract.Ensures(!String.IsNullOrEmpty(Contract.Result<string>()));
            Contract.Ensures(Contract.Result<string>() != null);

            return FullPath;
        }
        public static ErrorTuple<FilePath> TryParse(string potentialFilePath)
        {
            Contract.Ensures(Contract.Result<ErrorTuple<FilePath>>() != null);

            ErrorTuple<FilePath> result;
            // Null or whitespace input is turned into an error result here, without calling Parse.
            if(potentialFilePath.IsNullOrWhitespace())
                result = new ErrorTuple<FilePath>("The potential file path was empty.");
            else
            {
                try
                {
                    result = ErrorTuple.Create(FilePath.Parse(potentialFilePath));
                }
                catch
                {
                    // Any exception from Parse, including the missing-filename case and illegal
                    // path characters, becomes an error result and is not rethrown.
                    result = new ErrorTuple<FilePath>("The path '{0}' is not a legal file path.", potentialFilePath);
                }
            }

            return result;
        }

        /// <summary>
        /// Code Contracts checks these conditions after public members run. They restate what the
        /// constructor's preconditions establish.
        /// </summary>
        [ContractInvariantMethod]
        void ObjectInvariant()
        {
            Contract.Invariant(!String.IsNullOrEmpty(_filename));
            Contract.Invariant(_parentDir != null);
            Contract.Invariant(!String.IsNullOrEmpty(_fullPath));

            Contract.Invariant(Extension != null);
            Contract.Invariant(FileNameWithoutExtension != null);
        }
    }
}
