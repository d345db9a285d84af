/*
 * Validates a file-name field. An empty or whitespace-only string fails as required, and a string
 * holding any character from Path.GetInvalidFileNameChars fails with a list of those characters.
 * Any other string passes. Non-string values, including null, skip both checks and pass.
 */
using System.Globalization;
using System.IO;
using System.Windows.Controls;


namespace RevitPlugin.UI.View.Validations
{
    public class FileNameValidation : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            switch (value)
            {
                case string pathname:
                    var empty = string.IsNullOrWhiteSpace(pathname) ? new ValidationResult(false, "Field is required.") : ValidationResult.ValidResult;
                    if (empty.IsValid)
                    {
                        var invalidChars = Path.GetInvalidFileNameChars();
                        // For example, "a:b" fails because ':' is in the invalid set, while "a_b"
                        // passes.
                        return pathname.IndexOfAny(invalidChars) == -1
                            ? ValidationResult.ValidResult
                            : new ValidationResult(false, @"Unsupported characters: \ / : * ? "" < > | ");
                    }
                    return empty;
            }
            return ValidationResult.ValidResult;
        }
    }
}
