/*
 * Holds a list of file paths and rewrites its entries in place so they become absolute, or
 * relative to a given directory. ToAbsolute resolves only relative entries against the base;
 * ForceAbsolute first makes absolute entries relative to the base through MakeRelativeTo, then
 * resolves all of them, so every entry ends up under that base. Null entries are skipped by every
 * method, and the contracts state that the count never changes. Converted entries are replaced
 * with new path objects rather than altered.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using static System.Diagnostics.Contracts.Contract;

namespace NetPerf.Common
{
    public class FilePathList : List<FilePath>
    {
        // Absolutizes all relative paths in this list - relative to the given base directory
        public void ToAbsolute(DirectoryPath basePath)
        {
            Requires(basePath != null, "basePath");
            Requires(basePath.IsAbsolute, "Must be an absolute directory path");
            Ensures(this.Count == Contract.OldValue(this.Count));
            Ensures(Contract.ForAll(this, fp => (fp == null || fp.IsAbsolute)));

            MakeAllPathsAbsolute(basePath);
        }

        // Forces all paths in this list to be absolute, rebasing all absolute paths to the
        // given base directory
        public void ForceAbsolute(DirectoryPath forcedBasepath)
        {
            Requires(forcedBasepath != null, "basePath");
            Requires(forcedBasepath.IsAbsolute, "Must be an absolute directory path");
            Ensures(this.Count == Contract.OldValue(this.Count));
            Ensures(Contract.ForAll(this, fp => (fp == null || fp.IsAbsolute)));
            // Stricter than ToAbsolute: every non-null entry must end up under the forced base,
            // including ones that were absolute somewhere else.
            Ensures(Contract.ForAll(this, fi => fi == null || fi.FullPath.StartsWith(forcedBasepath.FullPath)));

            MakeAllPathsAbsolute(forcedBasepath, rebaseIfAbsoluteAlready: true);
        }

        private void MakeAllPathsAbsolute(DirectoryPath basePath, bool rebaseIfAbsoluteAlready = false)
        {
            Requires(basePath != null, "basePath");
            Requires(basePath.IsAbsolute, "Must be an absolute directory path");
            Ensures(this.Count == Contract.OldValue(this.Count));
            Ensures(Contract.ForAll(this, fp => (fp == null || fp.IsAbsolute)));
            // With rebasing, each entry must lie under the base; without it, an entry may instead
            // just share the base's drive, since already-absolute paths are kept as they are.
            Ensures(Contract.ForAll(this, fi => fi == null || (rebaseIfAbsoluteAlready && fi.FullPath.StartsWith(basePath.FullPath)) || (!rebaseIfAbsoluteAlready && (DirectoryPath.AreOnSameDrive(basePath, fi) || fi.FullPath.StartsWith(basePath.FullPath)))));

            // Must run before the loop: it turns absolute entries into relative ones, which the
            // loop then resolves against basePath.
            if (rebaseIfAbsoluteAlready)
                MakeRelativeTo(basePath);

            for (int i = 0; i < this.Count; ++i)
            {
                if (this[i] != null && this[i].IsRelative)
                {
                    // creates immutable type.
                    this[i] = this[i].ToAbsolutePath(basePath);
                }
            }
        }

        public void MakeRelativeTo(DirectoryPath basePath)
        {
            Requires(basePath != null, "basePath");
            Requires(basePath.IsAbsolute, "Must be an absolute directory path");
            Ensures(this.Count == Contract.OldValue(this.Count));
            Ensures(Contract.ForAll(this, fp => (fp == null || fp.IsRelative)));

            for (int i = 0; i < this.Count; ++i)
            {
                if (this[i] != null && this[i].IsAbsolute)
                {
                    // creates immutable type.
                    this[i] = this[i].MakeRelativeTo(basePath);
                }
            }
        }
    }
}
