using FluentValidation;
using FluentValidation.Results;
using System;
using System.Diagnostics.Contracts;
using System.Linq.Expressions;

namespace NetPerf.Common.Configuration
{
    /// <summary>
    /// Options on reporting when errors occur.
    /// </summary>
    internal class ProblemReportingOptions : IProblemReportingOptions, ISelfValidate<IProblemReportingOptions>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProblemReportingOptions"/> class.
        /// </summary>
        public ProblemReportingOptions()
        {
            // The defaults are to ask before sending, to allow contact, and to have no email yet.
            this.ContactOption = ReportOnError.Ask;
            this.CanContactForInfo = true;
            this.UserEmail = null;
        }

        /// <summary>
        /// Gets or sets if the customer can contacting regarding the problem.
        /// <para>If automatic reporting option is selected, this value is ignored and treated as true.</para>
        /// </summary>
        /// <value><c>true</c> if the customer can be contacted; otherwise, <c>false</c>.</value>
        public bool CanContactForInfo { get; set; }

        /// <summary>
        /// Gets or sets the reporting option for when errors occur.
        /// </summary>
        /// <value>The contact option.</value>
        public ReportOnError ContactOption { get; set; }

        /// <summary>
        /// Gets or sets the email the user is located at.
        /// </summary>
        /// <value>The email address of the user.</value>
        public string UserEmail { get; set; }

        /// <summary>
        /// Gets a <see cref="IValidator{T}"/> used to validate this instance.
        /// </summary>
        /// <value>The validator.</value>
        public IValidator<IProblemReportingOptions> Validator { [Pure] get
        {
            // A fresh validator is built on every access.
            var v = new InlineValidator<IProblemReportingOptions>();
            // The email is checked only while contact is allowed; with contact off, any value
            // passes.
            v.Add(o => o.RuleFor(p => p.UserEmail).EmailAddress().When(p => p.CanContactForInfo));
            Contract.Ensures(Contract.Result<IValidator<IProblemReportingOptions>>() != null);
            return v;
        } }

        /// <summary>
        /// Validates the specified properties in this instance using the <see cref="FluentValidation" /> system.
        /// <para>To perform full validation, pass null or an array of zero length.</para>
        /// </summary>
        /// <param name="properties">The properties to validate.</param>
        /// <returns>A <see cref="FluentValidation.Results.ValidationResult" /> indicating if the validation succeeded.</returns>
        public ValidationResult Validate(params Expression<Func<IProblemReportingOptions, object>>[] properties)
        {
            ValidationResult result;
            // Passing null or an empty array falls through to full validation.
            if (properties != null && properties.Length > 0)
            {
                result = this.Validator.Validate(this, properties);
            }
            else
            {
                result = this.Validator.Validate(this);//Perform full validation.
            }
            Contract.Ensures(Contract.Result<ValidationResult>() != null);
            return result;
        }
    }
}
