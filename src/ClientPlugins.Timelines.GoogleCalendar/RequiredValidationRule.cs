/*
 * A WPF validation rule that fails any value whose text is empty and returns a fixed prompt
 * message.
 */
using System.Globalization;
using System.Windows.Controls;

namespace ClientPlugins.Timelines.GoogleCalendar;

public class RequiredValidationRule : ValidationRule
{
    public override ValidationResult Validate(object? value, CultureInfo cultureInfo)
    {
        var result = new ValidationResult(true, null);

        if (value == null)
        {
            // Null becomes empty so that it fails too, while whitespace such as " " has length 1
            // and passes.
            value = string.Empty;
        }

        if (value.ToString().Length <= 0)
        {
            result = new ValidationResult(false, "You need to enter a value");
        }

        return result;
    }
}
