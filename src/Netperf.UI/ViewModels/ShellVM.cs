/*
 * A Caliburn.Micro conductor backs the main window and shows one configuration screen at a time.
 * The window geometry properties read and write the injected app configuration directly. The same
 * configuration holds the recent-files list, which is mirrored into the "Open Recent" submenu.
 * Menu commands create, open, save or run the current InstrumentationConfigVM, and
 * `_currentSettings` always points at the one most recently built by GetConfig. Running a
 * configuration saves it to a temporary file, starts the console executable on it in the
 * background, waits for it to exit, and deletes the file.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using System.IO;
using System.Linq;

using Netperf_UI.Utilities;

using NetPerf.Common;
using NetPerf.Common.Configuration;

using Caliburn.Micro;

using System.Collections.Generic;

namespace Netperf_UI.ViewModels
{
	internal class ShellVM : Conductor<NPScreen>
	{
		/// <summary>
		/// Holds the window position and the recent-file list; the Screen* properties keep no local
		/// copy, so every get and set goes straight to it.
		/// </summary>
		private readonly IAppConfig _config;
		private readonly IWindowManagerEx _winManager;
		private readonly IEventAggregator _events;
		/// <summary>
		/// Built once in the constructor and used as the suffix of every window title set by
		/// UpdateDisplayName.
		/// </summary>
		private readonly string _baseDisplayName;
		/// <summary>
		/// May stay null when SetAutoUpdate is never called, so every use is guarded and the "Check
		/// for Updates" item is disabled.
		/// </summary>
		private IAutoUpdateAdaptor _autoUpdate;
		/// <summary>
		/// Set only by GetConfig, which also moves the PropertyChanged subscription, so only this
		/// instance can change the title.
		/// </summary>
		private InstrumentationConfigVM _currentSettings;

		/// <summary>
		/// Notifies only when the value actually differs, so a binding that writes back the same
		/// value raises no extra change event.
		/// </summary>
		public double ScreenLeft
		{
			get { return _config.MainWindowPosition.ScreenLeft; }
			set 
			{
				if (_config.MainWindowPosition.ScreenLeft != value)
				{
					_config.MainWindowPosition.ScreenLeft = value;
					NotifyOfPropertyChange(() => ScreenLeft);
				}
			}
		}

		public double ScreenTop
		{
			get { return _config.MainWindowPosition.ScreenTop; }
			set 
			{
				if (_config.MainWindowPosition.ScreenTop != value)
				{
					_config.MainWindowPosition.ScreenTop = value;
					NotifyOfPropertyChange(() => ScreenTop);
				}
			}
		}

		public double ScreenHeight
		{
			get { return _config.MainWindowPosition.ScreenHeight; }
			set 
			{
				if (_config.MainWindowPosition.ScreenHeight != value)
				{
					_config.MainWindowPosition.ScreenHeight = value;
					NotifyOfPropertyChange(() => ScreenHeight);
				}
			}
		}

		public double ScreenWidth
		{
			get { return _config.MainWindowPosition.ScreenWidth; }
			set 
			{
				if (_config.MainWindowPosition.ScreenWidth != value)
				{
					_config.MainWindowPosition.ScreenWidth = value;
					NotifyOfPropertyChange(() => ScreenWidth);
				}
			}
		}

		/// <summary>
		/// Fixed minimums, unlike the position and size above, which come from the configuration.
		/// </summary>
		public int ScreenMinHeight { get { return 550; } }

		public int ScreenMinWidth { get { return 600; } }

		public int ScreenState
		{
			get { return _config.MainWindowPosition.ScreenState; }
			set 
			{
				if (_config.MainWindowPosition.ScreenState != value)
				{
					_config.MainWindowPosition.ScreenState = value;
					NotifyOfPropertyChange(() => ScreenState);
				}
			}
		}

		private BindableCollection<MenuItemVM> _menuItems;
		public BindableCollection<MenuItemVM> MenuItems { get { return _menuItems; } private set { _menuItems = value; } }

		private StatusBarVM _notificationArea;
		public StatusBarVM NotificationArea { get { return _notificationArea; } private set { _notificationArea = value; } }

		/// <summary>
		/// The recent list must be attached to the menu before the first file opens, because
		/// OpenConfigFile reorders it. If there is no recent file, or the first one fails to parse,
		/// `_currentSettings` is still null and a default configuration is created instead.
		/// </summary>
		public ShellVM(IAppConfig config, IWindowManagerEx windowManager, IEventAggregator events)
		{
			Contract.Requires(config != null);
			Contract.Requires(windowManager != null);
			Contract.Requires(events != null);

			_config = config;
			_winManager = windowManager;
			_events = events;
			_events.Subscribe(this);
			// Gives the version, then " x64 " or " x86 ", then " (Administrator) " or a single
			// space, so the title always ends in a space.
			_baseDisplayName = "NetPerf v" + Utility.NetperfVersion() + (Utility.Is64Bit() ? " x64 " : " x86 ") + (Utility.IsAdministrator() ? " (Administrator) " : " ");
			DisplayName = _baseDisplayName;
			#region Init Menu Items

			MenuItems = new BindableCollection<MenuItemVM>
				{
					new MenuItemVM("File", null, null, null, null) {
						new MenuItemVM("New", null, null, ExecuteNewConfig, null), 
						new MenuItemVM("Open", null, null, ExecuteOpenConfig, null),
						new MenuItemVM("Open Recent", null, null, null, null),
						new MenuItemVM("Execute", null, null, ExecuteRunActiveConfig, CanSaveConfig),
						new MenuItemVM("Save", null, null, ExecuteSaveConfig, CanSaveConfig),
						new MenuItemVM("Save As...", null, null, ExecuteSaveConfigAs, CanSaveConfig),
						new MenuItemVM("Exit", null, null, ExecuteExitApplication, null)
					},
					new MenuItemVM("Execute", null, null, ExecuteRunActiveConfig, CanSaveConfig),
					new MenuItemVM("Help", null, null, null, null) {
						new MenuItemVM("About Netperf", null, null, ExecuteShowAbout, null),
						new MenuItemVM("User Options", null, null, ExecuteShowUserOptions, null),
						new MenuItemVM("Check for Updates", null, null, ExecuteCheckForUpdates, CanCheckForUpdates)
					}
				};

			// The submenu is found by its text with Single, which throws if that text is renamed
			// or duplicated; ReplaceRecentMenuItem relies on the same lookup.
			MenuItems[0].Single(mi => mi.Text == "Open Recent").AddRange(_config.RecentSettingFiles.Select(f => FilePathToMenuItem(f)));
			#endregion
			NotificationArea = new StatusBarVM();
			FilePath firstPath = _config.RecentSettingFiles.FirstOrDefault();
			if (firstPath != null)
			{
				OpenConfigFile(firstPath);
			}
			if (_currentSettings == null)
			{
				ExecuteNewConfig(null);
			}
		}

		/// <summary>
		/// Takes ownership of the adaptor: any previous one is disposed before being replaced, and
		/// passing null simply disables update checks.
		/// </summary>
		public void SetAutoUpdate(IAutoUpdateAdaptor updater)
		{
			if (_autoUpdate != null)
			{
				_autoUpdate.Dispose();
				_autoUpdate = null;
			}
			_autoUpdate = updater;
		}

		/// <summary>
		/// The automatic update check runs only if an adaptor was set before the view loaded.
		/// </summary>
		protected override void OnViewLoaded(object view)
		{
			base.OnViewLoaded(view);
			if (_autoUpdate != null)
			{
				_autoUpdate.StartUpdateCheck();
			}
		}

		/// <summary>
		/// Whenever DeactivateItem is called for any other screen, the start-instructions screen is
		/// activated so the conductor is not left empty; skipping that case avoids reactivating it
		/// in a loop.
		/// </summary>
		public override void DeactivateItem(NPScreen item, bool close)
		{
			base.DeactivateItem(item, close);
			if (item.GetType() != typeof(StartInstructionsVM))
			{
				ActivateItem(IoC.Get<StartInstructionsVM>());
			}
		}

		/// <summary>
		/// Unsubscribes only on a real close, since a plain deactivation may be followed by
		/// reactivation.
		/// </summary>
		protected override void OnDeactivate(bool close)
		{
			if (close)
			{
				_events.Unsubscribe(this);
			}
			base.OnDeactivate(close);
		}

		/// <summary>
		/// Paths under 40 characters are shown whole; longer ones keep the trailing segments, each
		/// added while the kept length is still under 30. For example,
		/// C:\data\projects\benchmarks\network\tests\run.npconfig keeps run.npconfig, tests,
		/// network and benchmarks (12+5+7+10), with "..." and the root in front. The check comes
		/// before each addition, so the kept tail can exceed 30 characters.
		/// </summary>
		private MenuItemVM FilePathToMenuItem(FilePath fromPath)
		{
			string niceText;
			if (fromPath.FullPath.Length < 40)
			{
				niceText = fromPath;
			}
			else
			{
				string[] parts = fromPath.FullPath.SplitAndRemoveEmpty(new char[] { PathStub.DirectorySeparatorChar, PathStub.AltDirectorySeparatorChar });
				List<string> reversedParts = parts.Reverse().Aggregate(new List<string>(), (soFar, next) =>
					{
						if (soFar.Sum(s => s.Length) < 30)
						{
							soFar.Add(next);
						}
						return soFar;
					});
				reversedParts.Add("...");
				reversedParts.Add(PathStub.GetPathRoot(fromPath));
				reversedParts.Reverse();
				niceText = PathStub.Combine(reversedParts.ToArray());
			}
			// ReplaceRecentMenuItem casts each item's Tag back to FilePath, so recent items must
			// be built only here.
			return new MenuItemVM(niceText, fromPath, fromPath, ExecuteOpenRecentConfig, null);
		}

		/// <summary>
		/// Attached to the current configuration by GetConfig, and refreshes the title only when
		/// ConfigFilePath changes.
		/// </summary>
		private void UpdateDisplayName(object sender, PropertyChangedEventArgs e)
		{
			if (sender is InstrumentationConfigVM && e.PropertyName == "ConfigFilePath")
			{
				UpdateDisplayName();
			}
		}

		private void UpdateDisplayName()
		{
			// A saved file gives a title such as "run.npconfig in C:\tests - " followed by the
			// base name; an unsaved one starts with "Unsaved Configuration - ".
			DisplayName = _currentSettings.ConfigFilePath != null ? _currentSettings.ConfigFilePath.FileName + " in " + _currentSettings.ConfigFilePath.ParentDirectory + " - " + _baseDisplayName : "Unsaved Configuration - " + _baseDisplayName;
		}

		private void ExecuteNewConfig(object notUsed)
		{
			ActivateItem(GetConfig(InstrumentationSettingsParser.DefaultSettings, null));
		}

		/// <summary>
		/// Only the first selected file is opened; cancelling yields an empty array and nothing
		/// happens.
		/// </summary>
		private void ExecuteOpenConfig(object notUsed)
		{
			FilePath[] openFile = _winManager.OpenFiles("Choose file(s) to open", false, null, "Netperf Configuration File (*.npconfig)|*.npconfig");
			if (openFile.Length > 0)
			{
				OpenConfigFile(openFile[0]);
			}
		}

		/// <summary>
		/// Recent-file items pass their FilePath as the parameter; anything else is reported
		/// instead of opened.
		/// </summary>
		private void ExecuteOpenRecentConfig(object filePath)
		{
			FilePath openFile = filePath as FilePath;
			if (openFile == null)
			{
				_winManager.ShowMessage("Invalid or unknown Netperf Configuration file format.", this);
				return;
			}
			OpenConfigFile(openFile);
		}

		/// <summary>
		/// On a parse error nothing changes: the recent list and the active screen stay as they
		/// were. On success the file moves to the top of the recent list before its screen is
		/// activated.
		/// </summary>
		private void OpenConfigFile(FilePath fromFile)
		{
			var readConfig = InstrumentationSettingsParser.Read(fromFile);
			if (readConfig.HasError)
			{
				_winManager.ShowMessage("Invalid or unsupported/unknown Netperf Configuration file format.", this);
				return;
			}
			ReplaceRecentMenuItem(fromFile, fromFile);
			ActivateItem(GetConfig(readConfig.Data, fromFile));
		}

		/// <summary>
		/// Subscribes the new view model before unsubscribing the old one, then refreshes the title
		/// at once, because the new path does not raise ConfigFilePath changes by itself.
		/// </summary>
		private InstrumentationConfigVM GetConfig(IInstrumentationSettings settings, FilePath fromFile = null)
		{
			var toReturn = new InstrumentationConfigVM(_winManager, settings, fromFile);
			toReturn.PropertyChanged += UpdateDisplayName;
			if (_currentSettings != null)
			{
				_currentSettings.PropertyChanged -= UpdateDisplayName;
			}
			_currentSettings = toReturn;
			UpdateDisplayName();
			return toReturn;
		}

		/// <summary>
		/// Every caller passes the same path twice, so this moves an entry to the front. With 10
		/// entries and a new path, the list grows to 11 and the item at index 10 is dropped. The
		/// configuration list is then rewritten in menu order.
		/// </summary>
		private void ReplaceRecentMenuItem(FilePath previousPath, FilePath newPath)
		{
			Contract.Requires(newPath != null);
			MenuItemVM recents = MenuItems[0].Single(mi => mi.Text == "Open Recent");
			// If the open recent item already exists, remove it
			MenuItemVM previouslyKnown = recents.FirstOrDefault(mi => mi.Tag.Equals(previousPath));
			if (previouslyKnown != null)
			{
				recents.Remove(previouslyKnown);
			}
			// Add the item to the top of the list
			previouslyKnown = FilePathToMenuItem(newPath);
			recents.Insert(0, previouslyKnown);
			// Remove overflow
			MenuItemVM[] toRemove = recents.Skip(10).ToArray();
			recents.RemoveRange(toRemove);
			_config.RecentSettingFiles.Clear();
			_config.RecentSettingFiles.AddRange(recents.Select(mi => (FilePath)mi.Tag));
		}

		/// <summary>
		/// A configuration that was never saved falls through to Save As, so the user picks a path.
		/// </summary>
		private void ExecuteSaveConfig(object notUsed)
		{
			if (_currentSettings.ConfigFilePath == null)
			{
				ExecuteSaveConfigAs(notUsed);
				return;
			}
			SaveActiveConfig(_currentSettings.ConfigFilePath);
		}

		/// <summary>
		/// Enables Execute, Save and Save As, so none of them runs without a valid current
		/// configuration.
		/// </summary>
		private bool CanSaveConfig(object notUsed)
		{
			return _currentSettings != null && _currentSettings.IsValid();
		}

		/// <summary>
		/// With updateMRUList false, the file is written without changing ConfigFilePath or the
		/// recent list; the run command uses this for its temporary copy. The recent list is
		/// updated only when ConfigFilePath compares unequal (!=) to the path held before the save.
		/// </summary>
		private void SaveActiveConfig(FilePath toFile, bool updateMRUList = true)
		{
			if (!_currentSettings.IsValid())
			{
				_winManager.ShowMessage("The current settings are invalid. Please correct the errors before saving the current settings.");
				return;
			}
			FilePath previousPath = _currentSettings.ConfigFilePath;
			if (updateMRUList)
			{
				_currentSettings.ConfigFilePath = toFile;
			}
			InstrumentationSettingsParser.Write(toFile, _currentSettings.ExtractCurrentSettings());
			if (updateMRUList && previousPath != _currentSettings.ConfigFilePath)
			{
				ReplaceRecentMenuItem(_currentSettings.ConfigFilePath, _currentSettings.ConfigFilePath);
			}
		}

		private void ExecuteSaveConfigAs(object notUsed)
		{
			// The dialog starts at the current file, or empty if unsaved, and calls
			// SaveActiveConfig with the chosen path.
			_winManager.SaveFile(path => SaveActiveConfig(path), "Netperf Configuration File (*.npconfig)|*.npconfig", _currentSettings.ConfigFilePath != null ? (string)_currentSettings.ConfigFilePath : string.Empty, "Save a File");
		}

		/// <summary>
		/// Runs as a three-step coroutine: show a notice, do the work in a BackgroundResult, then
		/// close the notice.
		/// </summary>
		private void ExecuteRunActiveConfig(object notUsed)
		{
			// This is done on a background thread to prevent the UI from locking while the
			// netperf process runs
			IEnumerable<IResult> runProcessResults = new IResult[]
			{
				new DelegateResult(aec => _winManager.ShowNotification("Running external process. Please wait...")),
				new BackgroundResult(aec =>
				{
					FilePath netperfConsoleApp = Utility.NetperfConsole;
					// A missing console executable, or no path to derive a file name from, ends
					// the step silently.
					if (netperfConsoleApp == null || !FileStub.Exists(netperfConsoleApp))
					{
						return;
					}
					FilePath configPath = _currentSettings.ConfigFilePath ?? FilePath.Parse(_currentSettings.ApplicationToRun);
					if (configPath == null)
					{
						return;
					}
					// Only the folder is kept; the name becomes random with a .npconfig extension.
					// For example, C:\tests\app.exe becomes C:\tests\<random>.npconfig, so the
					// user's saved file is never overwritten.
					configPath = configPath.ChangeExtension(".npconfig").ChangeFileNameWithoutExtension(PathStub.GetRandomFileName());
					SaveActiveConfig(configPath, false);
					string arguments = string.Empty;
					arguments += @"useconfig """ + configPath + "\"";
					if (!_currentSettings.WorkingFolder.IsNullOrWhitespace())
					{
						string folderWithTrailingBackslashTrimmed = _currentSettings.WorkingFolder;
						// A trailing backslash would sit right before the closing quote, where
						// Windows command-line parsing reads it as an escaped quote, so one is
						// removed.
						if (folderWithTrailingBackslashTrimmed.EndsWith(@"\"))
						{
							folderWithTrailingBackslashTrimmed = folderWithTrailingBackslashTrimmed.Substring(0, folderWithTrailingBackslashTrimmed.Length - 1);
						}
						arguments += @" basedir """ + folderWithTrailingBackslashTrimmed + "\"";
					}
					// Add always-on options
					arguments += " pauseonerror";
					var startInfo = new ProcessStartInfo(netperfConsoleApp.FullPath, arguments);
					// Blocks this background step until the process exits, so the temporary file
					// is deleted only after it has been used.
					using (var process = Process.Start(startInfo))
					{
						process.WaitForExit();
					}
					ExceptionHelper.WrapFileOperation(() => FileStub.Delete(configPath));
				}),
				new DelegateResult(aec => _winManager.CloseNotification())
			};
			Coroutine.BeginExecute(runProcessResults.GetEnumerator());
		}

		private void ExecuteShowAbout(object notUsed)
		{
			_winManager.ShowDialog(IoC.Get<AboutVM>());
		}

		private void ExecuteShowUserOptions(object notUsed)
		{
			_winManager.ShowDialog(IoC.Get<UserOptionsVM>());
		}

		/// <summary>
		/// Manual check from the Help menu, enabled by CanCheckForUpdates only while an adaptor is
		/// set.
		/// </summary>
		private void ExecuteCheckForUpdates(object notUsed)
		{
			if (_autoUpdate != null)
			{
				_autoUpdate.StartUpdateCheck();
			}
		}

		private bool CanCheckForUpdates(object notUsed)
		{
			return _autoUpdate != null;
		}

		private void ExecuteExitApplication(object notUsed)
		{
			// Closing the conductor goes through OnDeactivate with close set to true, which
			// unsubscribes from the event aggregator.
			TryClose();
		}
	}
}
