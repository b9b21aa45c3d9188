/*
 * WPF validation rules for bound input: an integer, an existing file, an integer in an inclusive
 * range, and a non-empty string.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace CoreLib
{
	public class IsValidIntegerValidation : ValidationRule
	{
		public override ValidationResult Validate(object value, CultureInfo cultureInfo)
		{
			int input;
			// Parses value.ToString() with Int32.TryParse; the cultureInfo argument is not passed
			// on, and a null value throws rather than failing validation.
			if (!Int32.TryParse(value.ToString(), out input))
			{
				return new ValidationResult(false, "Must be a number!");
			}
			return ValidationResult.ValidResult;
		}
	}

	public class FileExistsValidation : ValidationRule
	{
		public override ValidationResult Validate(object value, CultureInfo cultureInfo)
		{
			if (!Io.File.Exists((string)value))
				return new ValidationResult(false, String.Format("File {0} does not exist", value));
			return ValidationResult.ValidResult;
		}
	}

	public class IsIntegerWithinRangeValidation : ValidationRule
	{
		public IsIntegerWithinRangeValidation()
		{
			// Defaults span all of int, so any parseable integer passes until Min or Max is set;
			// with Min 1 and Max 10, 1 and 10 pass and 11 fails.
			Min = Int32.MinValue;
			Max = Int32.MaxValue;
		}
		public int Min { get; set; }
		public int Max { get; set; }

		public override ValidationResult Validate(object value, CultureInfo cultureInfo)
		{
			int input;
			if (!Int32.TryParse(value.ToString(), out input))
			{
				return new ValidationResult(false, "Must be a number!");
			}
			if (input < Min || input > Max)
				return new ValidationResult(false, "Must be between " + Min + " and " + Max + ", inclusive!");
			else return ValidationResult.ValidResult;
		}
	}

	public class StringHasContent : ValidationRule
	{
		public int Min { get; set; }
		public int Max { get; set; }

		public override ValidationResult Validate(object value, CultureInfo cultureInfo)
		{
			// Casts to string, so a value of another type throws instead of failing validation.
			if (((string)value).Length == 0)
				return new ValidationResult(false, "String is empty!");
			return ValidationResult.ValidResult;
		}
	}
}
