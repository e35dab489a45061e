using System.Collections.Generic;
using System.IO;
using FluentValidation.Validators;

namespace NetPerf.Common.Validation
{
    /// <summary>
    /// Validates that a <see cref="FilePath"/>, or each <see cref="FilePath"/> of a list, names a file that exists.
    /// </summary>
    public class FileExistsValidator : PropertyValidator
    {
        protected override bool IsValid(PropertyValidatorContext context)
        {
            // A single FilePath is wrapped in a one-item array so both shapes share the loop. A
            // null or unrelated value becomes a null entry.
            var files = context.PropertyValue as IEnumerable<FilePath> ?? new[] { context.PropertyValue as FilePath };
            foreach (FilePath file in files)
            {
                // Null entries pass. Only a non-null path whose file is missing fails.
                if (file != null && !File.Exists(file.FullPath))
                    return false;
            }
            return true;
        }

        protected override string GetDefaultMessageTemplate()
        {
            return "'{PropertyName}' must name files that exist.";
        }
    }
}
