using FluentValidation.Validators;
using NetPerf.Common.Configuration;

namespace NetPerf.Common.Validation
{
    /// <summary>
    /// Validates that an active <see cref="IReportSetting"/> has a file to write to.
    /// </summary>
    public class IReportSettingValidator : PropertyValidator
    {
        protected override bool IsValid(PropertyValidatorContext context)
        {
            var report = context.PropertyValue as IReportSetting;
            // Passes for null, for a value that is not an IReportSetting, and for an inactive
            // setting. Only an active setting without an output file fails.
            return report == null || !report.IsActive || report.OutputFile != null;
        }

        protected override string GetDefaultMessageTemplate()
        {
            return "'{PropertyName}' needs an output file when it is active.";
        }
    }
}
