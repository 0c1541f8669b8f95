/*
 * Formats a template only after checking, by plain substring search, which placeholders it
 * contains, falling back to fewer arguments or to the unchanged template. The checks run in the
 * order {0}, {1}, {2}, and the multi-argument overloads hand the single-placeholder case to the
 * two-argument overload.
 */
using System;
namespace LanroRen.Helpers
{
	internal static class Utils
	{
		public static string SaveFormat(string formatstring, string value, string value2)
		{
			// This is an exact substring test, so "{0:N2}" or "{ 0}" does not match and such a
			// template comes back unformatted.
			if (formatstring.Contains("{0}"))
			{
				if (formatstring.Contains("{1}"))
				{
					return string.Format(formatstring, value, value2);
				}
				else
				{
					return SaveFormat(formatstring, value);
				}
			}
			else
			{
				// Without {0}, a template holding only "{1}" is returned with "{1}" left literally
				// in the text.
				return formatstring;
			}
		}

		public static string SaveFormat(string formatstring, string value)
		{
			if (formatstring.Contains("{0}"))
			{
				return string.Format(formatstring, value);
			}
			else
			{
				return formatstring;
			}
		}

		/// <summary>
		/// Formatiert den übergebenen Text sicher (beachte Anzahl von Formatierungswerten im Text).
		/// Textformat: Text1 ... {0} ... Text2 ... {1} ... Text3 ... {2} ...
		/// </summary>
		/// <param name="formatstring"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public static string SaveFormat(string formatstring, string value, string value2, DateTime value3)
		{
			if (formatstring.Contains("{0}"))
			{
				if (formatstring.Contains("{1}"))
				{
					if (formatstring.Contains("{2}"))
					{
						// value3 is a DateTime, formatted by the placeholder's own format
						// specifier, such as "{2:HH:mm}".
						return string.Format(formatstring, value, value2, value3);
					}
					else
					{
						return string.Format(formatstring, value, value2);
					}
				}
				else
				{
					return SaveFormat(formatstring, value);
				}
			}
			else
			{
				return formatstring;
			}
		}
	}
}
