/*
 * Turns one report filter into a text condition in one of two filter dialects, and turns the
 * filter's join into an AND or OR connector. Each conversion method first formats the value by
 * column type. Strings go in single quotes with doubled apostrophes, dates are wrapped in a
 * DateTime call with doubled double quotes, and any other type is checked by FormatScalarValue.
 * The method then wraps that value with the column and operator. No state is kept, so calls can
 * come in any order.
 */
using System;
using System.Globalization;

namespace TrackIt.Business.Reporting.CrystalReportingImpl
{
    /// <summary>
    /// All members are static and work only on their arguments.
    /// </summary>
    public class CrystalFormulaHelper
    {
        /// <summary>
        /// SQLdot Expression transform functions
        /// </summary>
        public static string ConvertFilterToSqlExpression(string columnName, ReportFilterField filter)
        {
            // Stays empty when the operator matches no case below, so an unhandled operator gives
            // an empty condition instead of an error.
            string strFilterString = string.Empty;
            string realValue = string.Empty;

            // The value is formatted before the operator is examined. So a column that is neither
            // string nor date, with a value that is not numeric or boolean, throws here even for
            // IsEmpty or NotEmpty, which never use the value.
            if (filter.ColumnType == typeof(string))
            {
                // A null value becomes '' and O'Neil becomes 'O''Neil', so an apostrophe cannot
                // end the literal early.
                realValue = string.Format("'{0}'", (filter.Value ?? string.Empty).Replace("'", "''"));
            }
            else if (filter.ColumnType == typeof(DateTime))
            {
                // Doubling embedded double quotes keeps the value inside the DateTime call; for
                // example x"y becomes DateTime ("x""y").
                realValue = string.Format("DateTime (\"{0}\")", (filter.Value ?? string.Empty).Replace("\"", "\"\""));
            }
            else
            {
                //numeric or boolean type 
                realValue = FormatScalarValue(filter.Value);
            }

            switch (filter.Operator)
            {
                // Strings are tested by length; every other type is tested for null.
                case ReportFilterField.FilterOperator.IsEmpty:
                {
                    //Empty string is string length is 0
                    if (filter.ColumnType != typeof(string))
                    {
                        strFilterString = string.Format("{0} is null", columnName);
                    }
                    else
                    {
                        strFilterString = string.Format("(Length ({0}) = 0)", columnName);
                    }
                }
                break;

                case ReportFilterField.FilterOperator.Equals:
                {
                    strFilterString = string.Format("({0} = {1})", columnName, realValue);
                }
                break;

                case ReportFilterField.FilterOperator.GreaterThan:
                {
                    strFilterString = string.Format("({0} > {1})", columnName, realValue);
                }
                break;

                case ReportFilterField.FilterOperator.GreaterThanOrEquals:
                {
                    strFilterString = string.Format("({0} >= {1})", columnName, realValue);
                }
                break;

                case ReportFilterField.FilterOperator.LessThan:
                {
                    strFilterString = string.Format("({0} < {1})", columnName, realValue);
                }
                break;

                case ReportFilterField.FilterOperator.LessThanOrEquals:
                {
                    strFilterString = string.Format("({0} <= {1})", columnName, realValue);
                }
                break;

                case ReportFilterField.FilterOperator.Like:
                {
                    // Uses the raw value with apostrophes doubled, not realValue, and adds *
                    // wildcards on both sides, so ab gives (col like '*ab*'). This happens for any
                    // column type, not only strings.
                    strFilterString = string.Format("({0} like '*{1}*')", columnName, (filter.Value ?? string.Empty).Replace("'", "''"));
                }
                break;

                case ReportFilterField.FilterOperator.NotEmpty:
                {
                    if (filter.ColumnType != typeof(string))
                    {
                        strFilterString = string.Format("{0} is not null", columnName);
                    }
                    else
                    {
                        strFilterString = string.Format("(Length ({0}) > 0)", columnName);
                    }
                }
                break;

                case ReportFilterField.FilterOperator.NotEquals:
                {
                    // This dialect writes inequality as !=, while ConvertFormulaToCrystalSyntax
                    // writes <>.
                    strFilterString = string.Format("({0} != {1})", columnName, realValue);
                }
                break;

                case ReportFilterField.FilterOperator.NotLike:
                {
                    strFilterString = string.Format("(not ({0} like '*{1}*'))", columnName, (filter.Value ?? string.Empty).Replace("'", "''"));
                }
                break;
            }

            return strFilterString;
        }

        /// <summary>
        /// The connector is padded with spaces on both sides so it can be placed directly between
        /// two conditions.
        /// </summary>
        public static string ConvertJoinToCrystalSyntax(ReportFilterField filter)
        {
            string strOperator = "";
            switch (filter.Join)
            { 
                    case ReportFilterField.FilterOperator.Or:
                    {
                        strOperator = " OR ";
                    }
                    break;

                    case ReportFilterField.FilterOperator.And:
                    {
                        strOperator = " AND ";
                    }
                    break;
                    default:
                          // Any join value other than Or or And throws ReportingException,
                          // including comparison operators.
                          throw new ReportingException(ReportingErrorCode.InvalidJoinOperator);
            }

            return strOperator;
        }

        /// <summary>
        /// TrackIT FilterExpression transform functions
        /// </summary>
        public static string ConvertFormulaToCrystalSyntax(string columnName, ReportFilterField filter)
        {
            // Same output-on-unmatched-operator rule as the SQL variant: an operator with no case
            // returns this empty string.
            string strFilterString = string.Empty;
            string realValue = string.Empty;
            
            if(filter.ColumnType == typeof(string))
            {
                // A string filter with a null or empty value is dropped (an empty string is
                // returned) unless it asks for emptiness. The SQL variant would instead produce a
                // comparison against ''.
                if(string.IsNullOrEmpty(filter.Value) && 
                    (filter.Operator != ReportFilterField.FilterOperator.IsEmpty) &&
                    (filter.Operator != ReportFilterField.FilterOperator.NotEmpty))
                {
                    // none of the above operator, empty string, just return
                    return strFilterString;
                }
                realValue = string.Format("'{0}'", (filter.Value ?? string.Empty).Replace("'", "''"));
            }
            else if(filter.ColumnType == typeof(DateTime))
            {
                realValue = string.Format("DateTime (\"{0}\")", (filter.Value ?? string.Empty).Replace("\"", "\"\""));
            }
            else
            {
                realValue = FormatScalarValue(filter.Value); //numeric or boolean type 
            }

            switch (filter.Operator)
            {
                case ReportFilterField.FilterOperator.IsEmpty:
                {
                    //Empty string is string length is 0 
                    if(filter.ColumnType != typeof(string))
                    {
                        // Uses the isnull function form here; NotEmpty negates it with not isnull.
                        strFilterString = string.Format("isnull({0})", columnName);
                    }
                    else
                    {
                        strFilterString = string.Format("(Length({0}) = 0)", columnName);
                    }
                }
                break;
                case ReportFilterField.FilterOperator.Equals:
                {
                    strFilterString = string.Format("({0} = {1})", columnName, realValue);
                }
                break;
                case ReportFilterField.FilterOperator.GreaterThan:
                {
                    strFilterString = string.Format("({0} > {1})", columnName, realValue);
                }
                break;
                case ReportFilterField.FilterOperator.GreaterThanOrEquals:
                {
                    strFilterString = string.Format("({0} >= {1})", columnName, realValue);
                }
                break;
                case ReportFilterField.FilterOperator.LessThan:
                {
                    strFilterString = string.Format("({0} < {1})", columnName, realValue);
                }
                break;
                case ReportFilterField.FilterOperator.LessThanOrEquals:
                {
                    strFilterString = string.Format("({0} <= {1})", columnName, realValue);
                }
                break;
                case ReportFilterField.FilterOperator.Like:
                {
                    if (filter.ColumnType == typeof(string))
                    {
                        // The value is already quoted, and % is mapped to *, so 'a%b' becomes
                        // 'a*b'. No wildcards are added, so only those the caller supplied apply.
                        // For non-string columns the value is used unchanged.
                        realValue = realValue.Replace("%", "*");
                    }
                    
                    strFilterString = string.Format("({0} like {1})", columnName, realValue);
                }
                break;
                case ReportFilterField.FilterOperator.NotEmpty:
                {
                    if(filter.ColumnType != typeof(string))
                    {
                        // The negated counterpart of the IsEmpty check for non-string columns.
                        strFilterString = string.Format("not isnull({0})", columnName);
                    }
                    else
                    {
                        strFilterString = string.Format("(Length({0}) > 0)", columnName);
                    }
                }
                break;
                case ReportFilterField.FilterOperator.NotEquals:
                {
                    strFilterString = string.Format("({0} <> {1})", columnName, realValue);
                }
                break;
                case ReportFilterField.FilterOperator.NotLike:
                {
                    if (filter.ColumnType == typeof(string))
                    {
                        // Same % to * mapping as Like, then the whole like test is negated.
                        realValue = realValue.Replace("%", "*");
                    }
                    
                    strFilterString = string.Format("(not ({0} like {1}))", columnName, realValue);
                }
                break;
            }

            return strFilterString;
        }

        /// <summary>
        /// Only validates the value; it returns the original string, untrimmed. For example " 5 "
        /// passes and comes back with its spaces.
        /// </summary>
        private static string FormatScalarValue(string value)
        {
            // Null or empty is returned unchanged. The caller then inserts nothing where the value
            // belongs.
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            string trimmed = value.Trim();
            bool boolValue;
            double numberValue;
            // bool.TryParse accepts true or false in any letter case.
            if (bool.TryParse(trimmed, out boolValue))
            {
                return value;
            }
            // Uses the invariant culture with Float style, so a decimal point and exponent are
            // allowed but thousands separators are not. For example 1.5e3 passes while 1,000 and
            // 1,5 fail. NaN and Infinity parse but are rejected here.
            if (double.TryParse(trimmed, NumberStyles.Float, CultureInfo.InvariantCulture, out numberValue)
                && !double.IsNaN(numberValue) && !double.IsInfinity(numberValue))
            {
                return value;
            }

            // Any other text, such as a word or a comma-formatted number, stops the conversion
            // with an ArgumentException naming value.
            throw new ArgumentException("Filter value is not a valid number or boolean.", "value");
        }


    }
}
