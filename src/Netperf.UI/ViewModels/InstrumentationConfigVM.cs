using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.Contracts;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using Caliburn.Micro;
using Netperf_UI.Aspects;
using NetPerf.Common;
using NetPerf.Common.Configuration;
using PostSharp.Aspects;
using PostSharp.Reflection;

namespace Netperf_UI.ViewModels
{
    /// <summary>
    /// Profiling settings page. The bound properties are text; Validate parses them into the
    /// settings object, and binding errors come from both this class and the settings object
    /// through IDataErrorInfo.
    /// </summary>
    internal class InstrumentationConfigVM : NPScreen, IDataErrorInfo
    {
        private readonly IWindowManagerEx _winManager;
        private readonly IInstrumentationSettings _settings;

        /// <summary>
        /// Keyed by view property name, or "IncludedAssemblies[i]" for a list entry; replaced as a
        /// whole by each Validate.
        /// </summary>
        private Dictionary<string, string> _validationErrors;

        /// <summary>
        /// We reset this flag at the end of the validation processing.  This prevents us from doing
        /// a huge amount of double work each time a UI binding asks for validation statuses.
        /// </summary>
        private bool _hasChangedSinceLastValidation;

        #region UI Data Model

        [CaliburnPropertyChangedAspect]
        public string ApplicationToRun { get; set; }

        [CaliburnPropertyChangedAspect]
        public string ApplicationParameters { get; set; }

        [CaliburnPropertyChangedAspect]
        public FilePath ConfigFilePath { get; set; }

        /// <summary>
        /// The file path the extract report is written to.
        /// </summary>
        [CaliburnPropertyChangedAspect]
        public string ExtractReportPath { get; set; }

        /// <summary>
        /// Allows us to easily check if the extract report is active w/o digging deep into the
        /// settings themselves.
        /// </summary>
        [CaliburnPropertyChangedAspect]
        public bool ExtractReportIsSelected { get; set; }

        /// <summary>
        /// No error for the object as a whole; errors are only reported per property.
        /// </summary>
        public string Error { get { return null; } } //IDataErrorInfo stuff.
        /// <summary>
        /// Validate is cheap when nothing changed. A parse error from this class wins over the
        /// settings object's own error for the mapped name.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                Validate();
                if (_validationErrors.ContainsKey(columnName))
                    return _validationErrors[columnName];

                // The settings object must implement IDataErrorInfo, or this cast throws.
                return ((IDataErrorInfo)_settings)[MapVMColumnToModelColumn(columnName)];
            }
        }

        [CaliburnPropertyChangedAspect]
        public BindableCollection<string> IncludedAssemblies { get; private set; }

        [CaliburnPropertyChangedAspect]
        public string StrongNameKeyFile { get; set; }

        /// <summary>
        /// A summary of how the specificed exe performed is collected when the report is written.
        /// This property allows the filepath to that report file to be chosen.
        /// </summary>
        [CaliburnPropertyChangedAspect]
        public string SummaryReportPath { get; set; }

        /// <summary>
        /// Allows us to easily check if the summary report is active w/o digging deep into the
        /// settings themselves.
        /// </summary>
        [CaliburnPropertyChangedAspect]
        public bool SummaryReportIsSelected { get; set; }

        /// <summary>
        /// Choose the working folder for the instrumented application and files.
        /// </summary>
        [CaliburnPropertyChangedAspect]
        public string WorkingFolder { get; set; }
        #endregion

        public InstrumentationConfigVM(IWindowManagerEx win, IInstrumentationSettings settings, FilePath saveLocation = null)
        {
            Contract.Requires(win != null);
            Contract.Requires(settings != null);

            // Created before any property is set, so the indexer has a dictionary even when
            // Validate returns early.
            _validationErrors = new Dictionary<string, string>();
            DisplayName = "Profiling Settings";
            ConfigFilePath = saveLocation;

            IncludedAssemblies = new BindableCollection<string>();
            // Subscribed before SyncWithModel adds the configured assemblies.
            IncludedAssemblies.CollectionChanged += IncludedAssemblies_CollectionChanged;

            _winManager = win;
            _settings = settings;

            // Must follow the assignment of _settings, which it reads. The setters it calls mark
            // the view model changed, so the first Validate does the full work.
            SyncWithModel();
        }

        private void IncludedAssemblies_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // An empty name tells WPF that every property changed, so all bindings reread and
            // revalidate.
            NotifyOfPropertyChange(string.Empty);
        }

        /// <summary>
        /// Updates the UI data model based on the settings object.
        /// </summary>
        private void SyncWithModel()
        {
            // The cast to object makes this a plain reference check, whatever equality FilePath
            // defines.
            ApplicationToRun = ((object)_settings.ApplicationToRun == null) ? string.Empty : (string)_settings.ApplicationToRun;
            ApplicationParameters = _settings.ApplicationParameters ?? string.Empty;

            // Added to the existing list; this method is only called from the constructor, when
            // the list is still empty.
            IncludedAssemblies.AddRange(_settings.AssembliesToInstrument.Select(a => a.FullPath));
            StrongNameKeyFile = (object)_settings.StrongNameKeyFile == null ? string.Empty : (string)_settings.StrongNameKeyFile;
            WorkingFolder = _settings.WorkingFolder ?? string.Empty;

            // Without a report the flag stays false and the path unset; Validate creates the
            // missing report later.
            if (_settings.SummaryReport != null)
            {
                SummaryReportIsSelected = _settings.SummaryReport.IsActive;
                SummaryReportPath = (object)_settings.SummaryReport.OutputFile == null ? string.Empty : (string)_settings.SummaryReport.OutputFile;

            }

            if (_settings.ExtractReport != null)
            {
                ExtractReportIsSelected = _settings.ExtractReport.IsActive;
                ExtractReportPath = (object)_settings.ExtractReport.OutputFile == null ? string.Empty : (string)_settings.ExtractReport.OutputFile;
            }
        }

        /// <summary>
        /// "SummaryReportPath" maps to "SummaryReport", "IncludedAssemblies[2]" to
        /// "AssembliesToInstrument"; any other name is passed through, so it must match the
        /// settings property.
        /// </summary>
        private string MapVMColumnToModelColumn(string columnName)
        {
            switch (columnName)
            {
                case "SummaryReportPath":
                    return "SummaryReport";

                case "ExtractReportPath":
                    return "ExtractReport";
            }

            if (columnName.StartsWith("IncludedAssemblies"))
                return "AssembliesToInstrument";

            return columnName;
        }

        /// <summary>
        /// Returns a validated version of the current data contained within the viewmodel.  
        /// Assumes the data has already been bound to the model.
        /// </summary>
        /// <returns>The current settings object with all the UI data bound to it.</returns>
        /// <exception cref="InvalidEnumArgumentException">
        /// If the ViewModel does not contain valid data to create a settings file.
        /// </exception>
        public IInstrumentationSettings ExtractCurrentSettings()
        {
            // IsValid runs Validate first, so the returned object holds the current UI values. It
            // is the same instance, not a copy: later edits here change it.
            if (!IsValid())
                throw new InvalidEnumArgumentException("The current settings are not valid! They cannot be extracted.");

            return _settings;
        }

        /// <summary>
        /// Handles key messages from the UI, specifically it lets you delete a list item with the space key.
        /// </summary>
        public void KeyPressed(KeyEventArgs key, ListView control)
        {
            // SelectedIndex above -1 means an item is selected. Removal goes by the item's text,
            // not by the selected index.
            if (key.Key == Key.Space && control.SelectedIndex > -1)
            {
                var selectedString = (control.SelectedItem == null ? string.Empty : control.SelectedItem.ToString());
                var index = IncludedAssemblies.IndexOf(selectedString);

                if (index > -1)
                    IncludedAssemblies.RemoveAt(index);

                // Forces revalidation and a refresh of every binding, even when nothing was
                // removed.
                NotifyOfPropertyChange(string.Empty);
            }
        }

        public bool IsValid()
        {
            Validate();

            // Both this class's parse errors and the settings object's own errors must be clear.
            return _validationErrors.IsEmpty() && !_settings.HasError;
        }

        /// <summary>
        /// Pushes the current values of the UI into the settings object.  Assumes
        /// all the main properties are already up to date.
        /// </summary>
        private void Validate()
        {
            // When no property changed since the last run, the errors of that run stay in place.
            if (!_hasChangedSinceLastValidation)
                return;

            //  Assign any new validation errors.
            var errors = new Dictionary<string, string>();

            if (ApplicationToRun.IsNullOrWhitespace())
            {
                // A blank field clears the setting rather than keeping the old value.
                _settings.ApplicationToRun = null;
            }
            else
            {
                var file = FilePath.TryParse(ApplicationToRun);

                // A failed parse converts to false; the setting then keeps its previous value
                // while the error is recorded.
                if (file)
                    _settings.ApplicationToRun = file.Data;
                else
                    errors.Add("ApplicationToRun", "Must be a legal filesystem path.");
            }

            _settings.ApplicationParameters = ApplicationParameters;

            // Rebuilt from scratch on each run so removals in the list reach the settings. A bad
            // entry is left out and keyed by its index, e.g. "IncludedAssemblies[1]".
            _settings.AssembliesToInstrument.Clear();
            for (int i = 0; i < IncludedAssemblies.Count; i++)
            {
                var file = FilePath.TryParse(IncludedAssemblies[i]);
                
                if (file)
                    _settings.AssembliesToInstrument.Add(file.Data);
                else
                    errors.Add("IncludedAssemblies[" + i + "]", "Must be a legal filesystem path.");
            }

            if (StrongNameKeyFile.IsNullOrWhitespace())
            {
                _settings.StrongNameKeyFile = null;
            }
            else
            {
                var file = FilePath.TryParse(StrongNameKeyFile);
                if (file)
                    _settings.StrongNameKeyFile = file.Data;
                else
                    errors.Add("StrongNameKeyFile", "Must be a legal filesystem path.");
            }

            if (_settings.SummaryReport == null)
            {
                // A missing report is created from the default with a fixed type: Executive for
                // the summary, Tabular for the extract.
                _settings.SummaryReport = InstrumentationSettingsParser.DefaultReport;
                _settings.SummaryReport.OutputType = NetperfReportType.Executive;
            }
            
            if (_settings.ExtractReport == null)
            {
                _settings.ExtractReport = InstrumentationSettingsParser.DefaultReport;
                _settings.ExtractReport.OutputType = NetperfReportType.Tabular;
            }

            // The active flags are copied whether or not a path is given.
            _settings.SummaryReport.IsActive = SummaryReportIsSelected;
            _settings.ExtractReport.IsActive = ExtractReportIsSelected;

            if (SummaryReportPath.IsNullOrWhitespace())
            {
                _settings.SummaryReport.OutputFile = null;
            }
            else
            {
                var file = FilePath.TryParse(SummaryReportPath);
                if (file)
                    _settings.SummaryReport.OutputFile = file.Data;
                else
                    errors.Add("SummaryReportPath", "Must be a legal filesystem path.");
            }

            if (ExtractReportPath.IsNullOrWhitespace())
            {
                _settings.ExtractReport.OutputFile = null;
            }
            else
            {
                var file = FilePath.TryParse(ExtractReportPath);
                if (file)
                    _settings.ExtractReport.OutputFile = file.Data;
                else
                    errors.Add("ExtractReportPath", "Must be a legal filesystem path.");
            }

            if (WorkingFolder.IsNullOrWhitespace())
            {
                _settings.WorkingFolder = null;
            }
            else
            {
                var file = FilePath.TryParse(WorkingFolder);
                if (file)
                    _settings.WorkingFolder = file.Data;
                else
                    errors.Add("WorkingFolder", "Must be a legal filesystem path.");
            }

            // The flag is cleared only after the new errors are in place, so the next call reuses
            // them until a property changes.
            _validationErrors = errors;
            _hasChangedSinceLastValidation = false;
        }

        #region EventHandling Buttons

        public void PickExecutableFile()
        {
            // The dialog opens at the current text.
            _winManager.PickAFile(ApplicationToRun, "Executable Files (*.exe)|*.exe",
                (string newPath) => ApplicationToRun = newPath, "Choose file(s) to open");
        }

        public void PickAssemblies()
        {
            var files = _winManager.OpenFiles("Choose file(s) to open", true, null, "Assemblies and Executables (*.dll, *.exe)|*.exe;*.dll");
            // Added after the existing entries; duplicates are not filtered out.
            IncludedAssemblies.AddRange(files.Select(f => f.FullPath));

            NotifyOfPropertyChange(string.Empty);
        } 

        public void PickWorkingFolder()
        {
            // The user picks any file and the folder that holds it is kept; a null path leaves the
            // folder unchanged.
            _winManager.PickAFile(WorkingFolder, "Choose Any File (*.*)|*.*",
                (string newPath) =>
                {
                    if (newPath != null)
                    {
                        var fixedPath = new FileInfo(newPath);
                        WorkingFolder = fixedPath.DirectoryName;   
                    }
                }, "Choose any file in the working folder.");
        }

        public void PickStrongNameKey()
        {
            _winManager.PickAFile(StrongNameKeyFile, "Public Key File (*.snk)|*.snk|All Files (*.*)|*.*",
                (string newPath) => StrongNameKeyFile = newPath, "Choose file(s) to open");
        }

        public void PickSummaryReportPath()
        {
            // The chosen FilePath is assigned to a text property through its implicit conversion.
            _winManager.SaveFile((FilePath newPath) => SummaryReportPath = newPath,
                "Html file (*.html)|*.html", SummaryReportPath, "Save a File");
        }

        public void PickExtractReportPath()
        {
            _winManager.SaveFile((FilePath newPath) => ExtractReportPath = newPath,
                "Xml File (*.xml)|*.xml", ExtractReportPath, "Save a File");
        }
        #endregion

        #region Optimization for collections.
        /// <remarks>IMPORTANT FACTS:  The reason this is in the UI model and not the
        /// settings object is that the settings object doesn't cause a total, continuous
        /// revalidation causing an exponential number of validation calls.  There is a flow of
        /// data from this -> settings -> this, because of how Validate assigns into the settings
        /// object as it goes, plus the fact that everything is bound to 'this'.  If you simply
        /// bind all the calls back to 'this', the control flow goes round and round requesting
        /// revalidation before UI is redrawn the first time.</remarks>
        public override void NotifyOfPropertyChange<TProperty>(
            System.Linq.Expressions.Expression<Func<TProperty>> property)
        {
            // All three ways to raise a change set the flag, so none of them can skip the next
            // Validate.
            _hasChangedSinceLastValidation = true;
            // Set before the base call, so a handler that reads the indexer during the event
            // already sees fresh validation.
            base.NotifyOfPropertyChange(property);
        }

        public override void NotifyOfPropertyChange(string propertyName)
        {
            _hasChangedSinceLastValidation = true;
            base.NotifyOfPropertyChange(propertyName);
        }

        public override void RaisePropertyChangedEventImmediately(string propertyName)
        {
            _hasChangedSinceLastValidation = true;
            base.RaisePropertyChangedEventImmediately(propertyName);
        }
        #endregion
    }
}
