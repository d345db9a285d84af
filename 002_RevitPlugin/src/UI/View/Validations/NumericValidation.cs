using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Controls;


namespace RevitPlugin.UI.View.Validations
{
    /// <summary>
    /// Validation rule that fails when the value matches the regular expression.
    /// </summary>
    /// <seealso cref="System.Windows.Controls.ValidationRule" />
    public class NumericValidation : ValidationRule
    {
        /// <summary>
        /// Gets or sets the regular expression.
        /// </summary>
        /// <value>
        /// The regex.
        /// </value>
        public string Regex { get; set; }

        /// <summary>
        /// Gets or sets the message which will be show if validation fails.
        /// </summary>
        /// <value>
        /// The message.
        /// </value>
        public string Message { get; set; }

        /// <summary>
        /// When overridden in a derived class, performs validation checks on a value.
        /// </summary>
        /// <param name="value">The value from the binding target to check.</param>
        /// <param name="cultureInfo">The culture to use in this rule.</param>
        /// <returns>
        /// A <see cref="T:System.Windows.Controls.ValidationResult" /> object.
        /// </returns>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Expects a string value; Regex names the forbidden pattern, not the allowed one.
            var text = (string)value;
            // The pattern is compiled again on every call and matches without regard to case.
            var regex = new Regex(Regex, RegexOptions.IgnoreCase);

            // Any match anywhere in the text fails validation; a pattern such as "[^0-9]"
            // therefore allows only digits.
            if (regex.IsMatch(text))
            {
                return new ValidationResult(false, Message);
            }
            else
            {
                return new ValidationResult(true, "");
            }
        }
    }
}
