/*
 * Validation attribute that rejects any character other than a letter, digit or '-', and reports
 * the position of the first offending character.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;

namespace SolmeRo.Common.ViewModels.Data;

public class NoSpecialCharactersAttribute : ValidationAttribute
{
    public NoSpecialCharactersAttribute() : base("Zeichen an Position {1} ist nicht erlaubt.")
    {
    }

    /// <summary>
    /// Returns the 1-based index of the first bad character, or 0 when all pass because
    /// FirstOrDefault yields int's default; "ab_c" gives 3.
    /// </summary>
    private int InvalidCharacter(string value) =>
        (from c in value.Select((c, idx) => new { Character = c, Index = idx + 1 })
         where !char.IsLetterOrDigit(c.Character) && !(c.Character == '-')
         select c.Index).FirstOrDefault();

    private int FirstInvalidCharacter { get; set; }

    public override bool IsValid(object value)
    {
        // Null is checked as an empty string and passes. The position is stored on the instance so
        // that FormatErrorMessage fills {1} with the most recently validated value.
        return (FirstInvalidCharacter = InvalidCharacter(value?.ToString() ?? "")) <= 0;
    }

    public override string FormatErrorMessage(string name)
    {
        return string.Format(CultureInfo.CurrentCulture, ErrorMessageString, name, FirstInvalidCharacter);
    }
}
