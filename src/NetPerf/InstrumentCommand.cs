using System;
using System.Diagnostics.Contracts;
using NetPerf.Common;
using System.Collections.Generic;

namespace NetPerf
{
	/// <summary>
	/// Holds the settings for one instrumentation run. Relative paths are resolved against
	/// BaseDirectory.
	/// </summary>
	internal class InstrumentCommand
	{
		public InstrumentCommand()
		{
			AssemblyPaths = new List<FilePath>();
			Excludes = new List<string>();
		}

		/// <summary>
		/// Get or set the list of assemblies to instrument.
		/// </summary>
		/// <remarks>Paths can be relative to the <see cref="BaseDirectory"/>.</remarks>
		public List<FilePath> AssemblyPaths { get; private set; }

		/// <summary>
		/// Gets or sets the <see cref="DirectoryPath"/> to store the backup of the original assemblies.
		/// </summary>
		/// <remarks>If no <see cref="BackupDirectory"/> is set a backup directory under the directory that contains the assembly is used.
		/// </remarks>
		public DirectoryPath BackupDirectory { get; set; }

		/// <summary>
		/// Gets or sets the directory used to expand relative paths contained in this <see cref="InstrumentCommand"/>.
		/// </summary>
		/// <remarks>
		/// <para>If the base directory is set individual paths are not required to be absolute and will be relative to the base directory.</para>
		/// <para><see cref="BackupDirectory"/> and <see cref="AssemblyPaths"/> are considered relative if they are not absolute.</para>
		/// <para>Setting a new base directory with <see cref="SetBaseDirectory"/> will expand and contract relative paths to use the new base directory.</para>
		/// </remarks>
		/// <example>If the base directory is "/Users/developer/Build" and an assembly path is set to "MyAssembly.dll" it is expanded to "/Users/developer/Build/MyAssembly.dll".</example>
		/// <example>If the base directory is "/Users/developer/Build" and an assembly path is set to "/Users/developer/Library/frameworks/Framework.dll" it's set to "/Users/developer/Library/frameworks/Framework.dll".</example>
		public DirectoryPath BaseDirectory { get; private set; }

		/// <summary>
		/// Gets or sets the list of excludes used when instrumenting.
		/// </summary>
		public List<string> Excludes { get; private set; }

		/// <summary>
		/// Gets or sets the path of the file that contains the global key.
		/// </summary>
		public FilePath GlobalKeyFile { get; set; }

		public bool HasBackupDirectory
		{
			get
			{
				return BackupDirectory != null;
			}
		}
		public bool HasGlobalKeyFile
		{
			get
			{
				return GlobalKeyFile != null;
			}
		}

		/// <summary>
		/// Gets or sets whether points are instrumented or not.
		/// </summary>
		public bool InstrumentPoints { get; set; }

		/// <summary>
		/// Get or set whether assemblies that do not have corresponding symbol files should be instrumented.
		/// </summary>
		public bool InstrumentWithoutSymbols { get; set; }
		
		/// <summary>
		/// Returns the directory to back up an assembly.
		/// </summary>
		public DirectoryPath GetBackupDirForAssembly(FilePath assembly)
		{
			Contract.Requires(assembly != null, "assembly");
			Contract.Ensures(Contract.Result<DirectoryPath>() != null);
			Contract.Ensures(Contract.Result<DirectoryPath>().IsAbsolute);

			// With no BackupDirectory, a "backup" folder beside the assembly is used. For example,
			// "Lib/My.dll" gives "Lib/backup".
			var result = BackupDirectory ?? assembly.ParentDirectory.AppendDirectoryPath("backup");
			// The Ensures above demands an absolute result, so a relative directory is expanded
			// against BaseDirectory.
			result = result.IsAbsolute ? result : result.ToAbsolutePath(BaseDirectory);
			return result;
		}
		/// <summary>
		/// Sets the base directory and updates relative paths to reference the new base directory.
		/// </summary>
		/// <param name="basePath">An absolute path to use as the base directory.</param>
		/// <remarks>Non-absolute paths are not changed.</remarks>
		public void SetBaseDirectory(DirectoryPath basePath)
		{
			Contract.Requires(basePath != null, "basePath");
			Contract.Requires(basePath.IsAbsolute);

			// Rebasing onto the current base would leave every path unchanged, so nothing is done.
			if (basePath == BaseDirectory)
				return;
			
			// Absolute paths are first made relative to the old base, so the expansion below moves
			// them onto basePath. For example, with base "/a", "/a/x.dll" becomes "x.dll", then
			// "/b/x.dll" under base "/b". With no old base, absolute paths keep their value.
			if (BaseDirectory != null)
			{
				if (HasBackupDirectory && BackupDirectory.IsAbsolute)
					BackupDirectory = BackupDirectory.MakeRelativeTo(BaseDirectory);
				for (var i = 0; i < AssemblyPaths.Count; i++)
					if (AssemblyPaths[i].IsAbsolute)
						AssemblyPaths[i] = AssemblyPaths[i].MakeRelativeTo(BaseDirectory);
			}
			// Relative paths, whether given that way or just contracted above, become absolute
			// under the new base.
			if (HasBackupDirectory && BackupDirectory.IsRelative)
				BackupDirectory = BackupDirectory.ToAbsolutePath(basePath);
			for (var i = 0; i < AssemblyPaths.Count; i++)
				if (AssemblyPaths[i].IsRelative)
					AssemblyPaths[i] = AssemblyPaths[i].ToAbsolutePath(basePath);
			// This is assigned last because the contraction above needs the old base.
			BaseDirectory = basePath;
		}

		[ContractInvariantMethod]
		private void ObjectInvariant()
		{
			Contract.Invariant(AssemblyPaths != null);
			Contract.Invariant(Excludes != null);
			// SetBaseDirectory only accepts absolute paths, so a set base is always absolute.
			Contract.Invariant(BaseDirectory == null || BaseDirectory.IsAbsolute);
		}
	}
}
