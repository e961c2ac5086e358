/*
 * Checks argument values, treating null and "" alike as empty. The Assert methods throw
 * ArgumentException or ArgumentNullException naming the argument, and return quietly otherwise.
 */
using System;

namespace TrackIt.Utility.Common
{
    /// <summary>
    /// Checks on argument values.
    /// </summary>
    public static class ValueUtility
    {
        public static bool IsEmptyOrNullString(string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static bool IsNotEmptyOrNullString(string value)
        {
            return !IsEmptyOrNullString(value);
        }

        public static void AssertNotEmptyOrNullString(string name, string value)
        {
            if (IsEmptyOrNullString(value))
            {
                // Whitespace such as " " passes, since IsNullOrEmpty does not trim.
                throw new ArgumentException("The value must not be null or empty.", name);
            }
        }

        public static void AssertNotNullObject(string name, object value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }
        }
    }
}
