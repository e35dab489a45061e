/*
 * Edits the problem-reporting settings. The constructor copies the contact option, consent flag
 * and email from the config, and later edits stay in this object without being written back.
 * Validation is exposed two ways: the IDataErrorInfo indexer returns the first error message for
 * one property, and Validate checks chosen properties or the whole object. Both go through the
 * Validator property, which builds a new rule set on each access.
 */
using Caliburn.Micro;
using FluentValidation;
using FluentValidation.Results;
using Microsoft.Win32;
using Netperf_UI.Aspects;
using System;
using System.ComponentModel;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Linq.Expressions;
using NetPerf.Common;
using NetPerf.Common.Configuration;

namespace Netperf_UI.ViewModels
{
    public class ProblemReportingOptionsVM : Screen, IDataErrorInfo, ISelfValidate<ProblemReportingOptionsVM>
    {
        public ReportOnError ContactOption { get; set; }

        public bool CanContactForInfo { get; set; }

        public string UserEmail { get; set; }

        public string Error { get { return null; } }

        public string this[string columnName]
        {
            get
            {
                // Returns null when the named property has no errors, which binding treats as
                // valid.
                return Validator.Validate(this, columnName).Errors.Select(e => e.ErrorMessage).FirstOrDefault();
            }
        }

        public ProblemReportingOptionsVM(IAppConfig config)
        {
            Contract.Requires(config != null);
            DisplayName = "Problem Reporting Options";
            var options = config.ProblemReportingOptions;
            ContactOption = options.ContactOption;
            CanContactForInfo = options.CanContactForInfo;
            UserEmail = options.UserEmail;
        }

        public IValidator<ProblemReportingOptionsVM> Validator
        {
            get
            {
                Contract.Ensures(Contract.Result<IValidator<ProblemReportingOptionsVM>>() != null);
                var v = new InlineValidator<ProblemReportingOptionsVM>();
                // The email must be a valid address only while CanContactForInfo is true; with
                // consent off, any value passes.
                v.RuleFor(o => o.UserEmail)
                    .EmailAddress()
                    .When(o => o.CanContactForInfo);
                return v;
            }
        }

        public ValidationResult Validate(params Expression<Func<ProblemReportingOptionsVM, object>>[] properties)
        {
            Contract.Ensures(Contract.Result<ValidationResult>() != null);
            ValidationResult r;
            // A null or empty properties array validates every rule rather than none.
            if(properties != null && properties.Length > 0)
            {
                r = Validator.Validate(this, properties);
            }
            else
            {
                r = Validator.Validate(this);
            }
            return r;
        }
    }
}
