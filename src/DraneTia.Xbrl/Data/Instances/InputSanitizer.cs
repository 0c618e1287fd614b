/*
 * Converts loosely typed values for a named item into string, int, double, decimal, DateTime or
 * bool. Each converter first tries an exact unboxing cast, then falls back to parsing the text
 * that ToString extracts, using the current culture. When the value is neither the target type nor
 * parseable text, the failure is logged through MessageLogger. ThrowException then raises an
 * ArgumentException naming the namespace, the item and the expected type.
 */
using System;
using System.Globalization;
using System.Reflection;
using DraneTia.Shared.Logging;

namespace DraneTia.Xbrl.Data.Instances
{
    internal sealed class InputSanitizer
    {
        public static string ToString(string namespaceName, string name, object value)
        {
            try
            {
                // A null value casts to a null string, while any non-string object raises
                // InvalidCastException here.
                return ((string)(value));
            }
            catch (InvalidCastException ex)
            {
                MessageLogger.LogError(ex, MethodBase.GetCurrentMethod().DeclaringType.ToString());
                ThrowException(namespaceName, name, value, "String");
            }

            // Reached only if ThrowException returned, which it never does; the language still
            // needs a return on this path, as in the converters below.
            return string.Empty;
        }

        public static int ToInteger(string namespaceName, string name, object value)
        {
            try
            {
                // Unboxing needs the exact type, so a boxed long or short fails here just as a
                // string does.
                return ((int)(value));
            }
            catch (InvalidCastException)
            {
				// try to parse the value anyway, if the ToString doesn't succeed it throws a different exception
                try
                {
					// Example: the string "42" fails the cast above, passes ToString and parses to
					// 42. A non-string object makes ToString throw ArgumentException, which this
					// FormatException handler does not catch, so that message names String as the
					// expected type.
					return int.Parse(ToString(namespaceName, name, value), NumberStyles.Integer, System.Globalization.CultureInfo.CurrentCulture);
                }
                catch (FormatException ex)
                {
					MessageLogger.LogError(ex, MethodBase.GetCurrentMethod().DeclaringType.ToString());
					ThrowException(namespaceName, name, value, "Integer");
                }
            }

            return 0;
        }


        public static double ToDouble(string namespaceName, string name, object value)
        {
            try
            {
                return ((double)(value));
            }
            catch (InvalidCastException)
            {
                try
                {
                    // A boxed int is widened to double, so integer inputs succeed without parsing.
                    return ((int)(value));
                }
                catch (InvalidCastException)
                {
                    // try to parse the value anyway, if the ToString doesn't succeed it throws a different exception
                    try
                    {
						// Currency style accepts a currency symbol, group separators and
						// parentheses for negatives under the current culture, so "1,234.50" in an
						// English culture becomes 1234.5.
						return double.Parse(ToString(namespaceName, name, value), NumberStyles.Currency, System.Globalization.CultureInfo.CurrentCulture);
                    }
                    catch (Exception ex)
                    {
                        // Catching Exception also takes the ArgumentException from ToString, so a
                        // non-string object is reported again with Double as the expected type.
                        MessageLogger.LogError(ex, MethodBase.GetCurrentMethod().DeclaringType.ToString());
                        ThrowException(namespaceName, name, value, "Double");
                    }

                }
            }

            return 0;
        }


        public static decimal ToDecimal(string namespaceName, string name, object value)
        {
            try
            {
                return ((decimal)(value));
            }
            catch (InvalidCastException)
            {
                try
                {
                    return value is string text ? decimal.Parse(text, NumberStyles.Currency, CultureInfo.CurrentCulture) : (decimal)(ToDouble(namespaceName, name, value));
                }
                catch (FormatException)
                {
                    // try to parse the value anyway, if the ToString doesn't succeed it throws a different exception
                    try
                    {
						// Reached after a string failed to parse; the same parse fails again, so
						// control lands in the handler below, which reports Decimal.
						return decimal.Parse(ToString(namespaceName, name, value), NumberStyles.Currency, System.Globalization.CultureInfo.CurrentCulture);
                    }
                    catch (Exception ex)
                    {
                        MessageLogger.LogError(ex, MethodBase.GetCurrentMethod().DeclaringType.ToString());
                        ThrowException(namespaceName, name, value, "Decimal");
                    }

                }
            }

            return decimal.Zero;
        }


        public static DateTime ToDateTime(string namespaceName, string name, object value)
        {
            try
            {
                return ((DateTime)(value));
            }
            catch (InvalidCastException)
            {
                try
                {
                    // DateTime.Parse uses the current culture, so the order of day and month
                    // follows the user's settings.
                    return DateTime.Parse(ToString(namespaceName, name, value), System.Globalization.CultureInfo.CurrentCulture);
                }
                catch (FormatException ex)
                {
                    MessageLogger.LogError(ex, MethodBase.GetCurrentMethod().DeclaringType.ToString());
                    ThrowException(namespaceName, name, value, "DateTime");
                }
            }

            return DateTime.MinValue;
        }


        public static bool ToBoolean(string namespaceName, string name, object value)
        {
            try
            {
                return ((bool)(value));
            }
            catch (InvalidCastException)
            {
                try
                {
                    // bool.Parse ignores culture and accepts only true or false, case-insensitive,
                    // with surrounding white space allowed.
                    return bool.Parse(ToString(namespaceName, name, value));
                }
                catch (FormatException ex)
                {
                    MessageLogger.LogError(ex, MethodBase.GetCurrentMethod().DeclaringType.ToString());
                    ThrowException(namespaceName, name, value, "Boolean");
                }

            }

            return false;
        }

        private static void ThrowException(string namespaceName, string name, object value, string expected)
        {
			CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
			string message = "The value '{0}' added for '{1}' '{2}' should be a {3} instead of {4}";
			// The message ends with the runtime type name of the value, for example Int64 for a
			// boxed long.
			throw new ArgumentException(string.Format(culture, message, value, namespaceName, name, expected, value.GetType().Name));
        }
    }
}
