using System;
using System.Linq.Expressions;
using FluentValidation;
using FluentValidation.Results;

namespace NetPerf.Common
{
    /// <summary>
    /// An object that validates itself with the <see cref="FluentValidation" /> system.
    /// </summary>
    public interface ISelfValidate<T>
    {
        IValidator<T> Validator { get; }

        /// <summary>
        /// Validates the given properties, or all of them when none are given.
        /// </summary>
        ValidationResult Validate(params Expression<Func<T, object>>[] properties);
    }
}
