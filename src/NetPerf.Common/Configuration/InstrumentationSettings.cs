/*
 * Holds the settings for instrumenting assemblies and running an application, and reports their
 * validation errors through IDataErrorInfo so a bound UI can show a message per property. Each
 * public setter, and each change inside the two BindingLists, sets a change flag; GetErrors runs
 * the FluentValidation rules built by Validator, stores the failures keyed by property name and
 * clears that flag. Error, HasError and the indexer all call GetErrors, so every read validates
 * the whole object again.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Linq.Expressions;
using FluentValidation;
using FluentValidation.Results;
using NetPerf.Common.Validation;

namespace NetPerf.Common.Configuration
{
    internal class InstrumentationSettings : IInstrumentationSettings, ISelfValidate<IInstrumentationSettings>, IDataErrorInfoEx, IDataErrorInfo
    {
        /// <summary>
        /// Set by the public setters and by list edits, cleared after each run of GetErrors.
        /// </summary>
        private bool _hasChangedSinceLastValidation;
        /// <summary>
        /// Failures from the latest GetErrors call, keyed by property name.
        /// </summary>
        private Dictionary<string, string> _validationErrors;
        private FilePath _applicationToRun;
        private string _applicationParameters;
        private FilePath _strongNameKeyFile;
        private IList<FilePath> _assembliesToInstrument;
        private IList<string> _instrumentationExclusions;
        private IReportSetting _summaryReport;
        private IReportSetting _extractReport;
        private string _workingFolder;

        public FilePath ApplicationToRun
        {
            get { return _applicationToRun; }
            set
            {
                // Assigning the value already held leaves the change flag untouched.
                if (value != _applicationToRun)
                {
                    _applicationToRun = value;
                    _hasChangedSinceLastValidation = true;
                }
            }
        }

        public string ApplicationParameters
        {
            get { return _applicationParameters; }
            set
            {
                if (value != _applicationParameters)
                {
                    _applicationParameters = value;
                    _hasChangedSinceLastValidation = true;
                }
            }
        }

        public FilePath StrongNameKeyFile
        {
            get { return _strongNameKeyFile; }
            set
            {
                if (value != _strongNameKeyFile)
                {
                    _strongNameKeyFile = value;
                    _hasChangedSinceLastValidation = true;
                }
            }
        }

        public IList<FilePath> AssembliesToInstrument
        {
            get
            {
                // The constructor assigns a list before any read, which is what keeps this
                // postcondition.
                Contract.Ensures(Contract.Result<IList<FilePath>>() != null);
                return _assembliesToInstrument;
            }
            // Replacing the list here does not set the change flag, and the new list gets no
            // ListChanged handler from this class.
            internal set
            {
                _assembliesToInstrument = value;
            }
        }

        public IList<string> InstrumentationExclusions
        {
            get
            {
                Contract.Ensures(Contract.Result<IList<string>>() != null);
                return _instrumentationExclusions;
            }
            internal set
            {
                _instrumentationExclusions = value;
            }
        }

        public IReportSetting SummaryReport
        {
            get { return _summaryReport; }
            set
            {
                if (value != _summaryReport)
                {
                    _summaryReport = value;
                    _hasChangedSinceLastValidation = true;
                }
            }
        }

        public IReportSetting ExtractReport
        {
            get { return _extractReport; }
            set
            {
                if (value != _extractReport)
                {
                    _extractReport = value;
                    _hasChangedSinceLastValidation = true;
                }
            }
        }

        public string WorkingFolder
        {
            get { return _workingFolder; }
            set
            {
                if (_workingFolder != value)
                {
                    _workingFolder = value;
                    _hasChangedSinceLastValidation = true;
                }
            }
        }

        public InstrumentationSettings()
        {
            // BindingList raises ListChanged when items are added, removed or replaced, so editing
            // the contents marks the settings changed even though no setter runs.
            var assemblies = new BindingList<FilePath>();
            assemblies.ListChanged += OnListChanged;

            var exclusions = new BindingList<string>();
            exclusions.ListChanged += OnListChanged;

            // default assembly list to empty
            AssembliesToInstrument = assemblies;

            // default instrumentation exclusion list to empty
            InstrumentationExclusions = exclusions;

            _validationErrors = new Dictionary<string, string>();
            // Starts marked as changed because the settings have not been validated yet.
            _hasChangedSinceLastValidation = true;
        }

        /// <summary>
        /// Shared handler for both lists, since any edit to either one affects validation.
        /// </summary>
        private void OnListChanged(object sender, ListChangedEventArgs e)
        {
            _hasChangedSinceLastValidation = true;
        }

        public string  Error
        {
            get
            {
                // Validates twice, once inside HasError and again in GetErrors, and returns the
                // first stored message, or an empty string when there are no failures.
                return HasError
                    ? GetErrors().First().Value
                    : string.Empty;
            }
        }

        public bool HasError
        {
            get { return GetErrors().IsNotEmpty(); }
        }

        public string this[string columnName]
        {
            get
            {
                // columnName must match a property name as FluentValidation reports it, so a null
                // ApplicationToRun gives "An executable is required." for "ApplicationToRun".
                Dictionary<string, string> errors = GetErrors();
                return errors.ContainsKey(columnName)
                    ? errors[columnName]
                    : string.Empty;
            }
        }

        public Dictionary<string, string> GetErrors()
        {
            ValidationResult validationResult = Validate();

            // ToDictionary throws ArgumentException if two failures share a property name, so each
            // property may report at most one failure per run.
            _validationErrors = validationResult.Errors
                .ToDictionary(vf => vf.PropertyName, vf => vf.ErrorMessage);

            _hasChangedSinceLastValidation = false;

            return _validationErrors;
        }

        public IValidator<IInstrumentationSettings> Validator
        {
            get
            {
                // A new validator is built on each read, so every Validate call builds the rule
                // set again.
                var validator = new InlineValidator<IInstrumentationSettings>();

                // ApplyConditionTo.CurrentValidator limits the null check to the file-exists step:
                // null gets the "required" message, and a path to a missing file gets "must
                // exist".
                validator.Add(v => v.RuleFor(x => x.ApplicationToRun)
                    .NotNull().WithMessage("An executable is required.")
                    .SetValidator(new FileExistsValidator())
                    .When(x => x.ApplicationToRun != null, ApplyConditionTo.CurrentValidator)
                    .WithMessage("The executable must exist."));

                // This condition covers the whole rule, so the key file is optional and a null
                // value passes.
                validator.Add(v => v.RuleFor(x => x.StrongNameKeyFile)
                    .SetValidator(new FileExistsValidator())
                    .When(x => x.StrongNameKeyFile != null)
                    .WithMessage("The strong name key file must exist."));

                validator.Add(v => v.RuleFor(x => x.AssembliesToInstrument)
                    .NotEmpty().WithMessage("At least one assembly must be selected for profiling.")
                    .SetValidator(new FileExistsValidator())
                    .When(x => x.AssembliesToInstrument != null));

                // Reports are optional: null is skipped, and a non-null report that fails
                // IReportSettingValidator gets this message instead of that validator's own.
                validator.Add(v => v.RuleFor(x => x.SummaryReport)
                    .SetValidator(new IReportSettingValidator())
                    .When(x => x.SummaryReport != null)
                    .WithMessage("A summary report file path is required."));

                validator.Add(v => v.RuleFor(x => x.ExtractReport)
                    .SetValidator(new IReportSettingValidator())
                    .When(x => x.ExtractReport != null)
                    .WithMessage("A extract report file path is required."));

                return validator;
            }
        }

        public ValidationResult Validate(params Expression<System.Func<IInstrumentationSettings, object>>[] properties)
        {
            // Passing property expressions, such as x => x.ApplicationToRun, runs only the rules
            // for those properties; a null or empty array runs every rule.
            return properties != null && properties.Length > 0 ? Validator.Validate(this, properties) : Validator.Validate(this);
        }
    }
}
