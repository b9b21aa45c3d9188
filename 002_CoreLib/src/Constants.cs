/*
 * Shared named values: byte and bit counts for binary size units, length and distance conversions,
 * Earth dimensions, and buffer and timeout defaults.
 */
namespace CoreLib
{
	public static class Constants
	{
		public const string Empty = "";
		public const byte ZeroByte = 0;
		public const byte OneByte = 1;
		public const int Zero = 0;
		public const int One = 1;
		public const bool False = false;
		public const bool True = true;

		public const int BitsPerByte = 8;
		public const int BytesPerKilobyte = 1024;
		/// <summary>
		/// Bit counts are byte counts times BitsPerByte; from BitsPerGigabyte on they exceed
		/// int.MaxValue, hence long.
		/// </summary>
		public const int BitsPerKilobyte = 8192;
		public const int BytesPerMegabyte = 1048576;
		public const int BitsPerMegabyte = 8388608;
		public const int BytesPerGigabyte = 1073741824;
		public const long BitsPerGigabyte = 8589934592;
		public const long BytesPerTerabyte = 1099511627776;
		public const long BitsPerTerabyte = 8796093022208;
		public const long BytesPerPetabyte = 1125899906842624;
		public const long BitsPerPetabyte = 9007199254740992;

		/// <summary>
		/// 0x400 is 1024.
		/// </summary>
		public const int DefaultBuffer = 0x400;
		/// <summary>
		/// Milliseconds: 60 × 1000 = 60000.
		/// </summary>
		public const int DefaultSmallProcessTimeout = 60 * 1000; // 1 minute

		public const int FeetPerMile = 5280;
		/// <summary>
		/// The reciprocal of CentimetersPerInch, 1 / 2.54.
		/// </summary>
		public const double InchesPerCentimeter = 0.3937007874015748;
		public const double CentimetersPerInch = 2.54;
		public const int InchesPerFoot = 12;
		public const int FeetPerYard = 3;
		public const double KilometersPerMile = 1.609344;

		public const double EarthEquatorialRadiusInMiles = 3963.19;
		public const double EarthEquatorialRadiusInKnots = 3443.9;
		public const double EarthEquatorialRadiusInKilometers = 6378.137;

		public const double EarthEquatorialCircumferenceInMiles = 24901.5;
		public const int EarthEquatorialCircumferenceInKilometers = 40075;
	}
}
