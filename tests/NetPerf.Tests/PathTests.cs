/*
 * Checks that DirectoryPath and FilePath compare and hash so that a HashSet finds an entry under
 * another spelling. The spellings tried are a different letter case, a trailing "." segment, and a
 * relative path against its full form under the current directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NetPerf.Common;
using Xunit;

namespace NetPerf.Tests
{
    public class PathTests
    {
        [Fact]
        public void EqualPathsFindEachOtherInAHashSet()
        {
            var dir = TestFiles.NewFolder();
            var dirs = new HashSet<DirectoryPath> { DirectoryPath.Parse(Path.Combine(dir, "Sub")), DirectoryPath.Parse("rel") };
            var files = new HashSet<FilePath> { FilePath.Parse(Path.Combine(dir, "A.txt")) };

            Assert.True(dirs.Contains(DirectoryPath.Parse(Path.Combine(dir, "sub", "."))));
            Assert.True(dirs.Contains(DirectoryPath.Parse(Path.Combine(Environment.CurrentDirectory, "rel"))));
            Assert.True(files.Contains(FilePath.Parse(Path.Combine(dir, "a.txt"))));
        }
    }
}
