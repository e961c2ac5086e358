/*
 * Pins down how one report filter becomes a condition on column c, once in Crystal formula syntax
 * and once as an SQL expression, and how a filter's join becomes the text between two conditions.
 * Each InlineData row gives the column type, operator and value, then the exact expected text.
 */
using System;
using TrackIt.Business.Reporting;
using TrackIt.Business.Reporting.CrystalReportingImpl;
using Xunit;
using Op = TrackIt.Business.Reporting.ReportFilterField.FilterOperator;

namespace TrackIt.Tests
{
    public class CrystalFormulaHelperTests
    {
        /// <summary>
        /// Sets Join to the same operator, so the join tests can pass Or or And through the one
        /// parameter.
        /// </summary>
        private static ReportFilterField Filter(Type type, Op op, string value)
        {
            return new ReportFilterField { ColumnType = type, Operator = op, Value = value, Join = op };
        }

        /// <summary>
        /// Single quotes in string values are doubled, so a'b becomes 'a''b'. In Like and NotLike
        /// each % becomes the * wildcard, while other operators keep % as it is. Equals on an empty
        /// value gives an empty string, meaning no condition, but IsEmpty and NotEmpty need no
        /// value, even null. Dates go inside DateTime ("...") with double quotes doubled, and
        /// numbers and booleans are written bare.
        /// </summary>
        [Theory]
        [InlineData(typeof(string), Op.IsEmpty, "a'b%", "(Length(c) = 0)")]
        [InlineData(typeof(string), Op.Equals, "a'b%", "(c = 'a''b%')")]
        [InlineData(typeof(string), Op.GreaterThan, "a'b%", "(c > 'a''b%')")]
        [InlineData(typeof(string), Op.GreaterThanOrEquals, "a'b%", "(c >= 'a''b%')")]
        [InlineData(typeof(string), Op.LessThan, "a'b%", "(c < 'a''b%')")]
        [InlineData(typeof(string), Op.LessThanOrEquals, "a'b%", "(c <= 'a''b%')")]
        [InlineData(typeof(string), Op.Like, "%a'b%", "(c like '*a''b*')")]
        [InlineData(typeof(string), Op.NotEmpty, "a'b%", "(Length(c) > 0)")]
        [InlineData(typeof(string), Op.NotEquals, "a'b%", "(c <> 'a''b%')")]
        [InlineData(typeof(string), Op.NotLike, "%a'b%", "(not (c like '*a''b*'))")]
        [InlineData(typeof(string), Op.Equals, "", "")]
        [InlineData(typeof(string), Op.IsEmpty, "", "(Length(c) = 0)")]
        [InlineData(typeof(string), Op.NotEmpty, null, "(Length(c) > 0)")]
        [InlineData(typeof(DateTime), Op.Equals, "1\"2", "(c = DateTime (\"1\"\"2\"))")]
        [InlineData(typeof(DateTime), Op.IsEmpty, "", "isnull(c)")]
        [InlineData(typeof(DateTime), Op.NotEmpty, "", "not isnull(c)")]
        [InlineData(typeof(int), Op.GreaterThan, "-1.5e3", "(c > -1.5e3)")]
        [InlineData(typeof(bool), Op.Equals, "true", "(c = true)")]
        public void ConvertFormulaToCrystalSyntax_GivesCrystalFormula(Type type, Op op, string value, string expected)
        {
            Assert.Equal(expected, CrystalFormulaHelper.ConvertFormulaToCrystalSyntax("c", Filter(type, op, value)));
        }

        /// <summary>
        /// The SQL form differs from the Crystal one. Length takes a space before its parenthesis,
        /// NotEquals is != instead of &lt;&gt;, and empty dates are tested with is null and is not
        /// null. A Like value with no % is still wrapped in * on both sides.
        /// </summary>
        [Theory]
        [InlineData(typeof(string), Op.IsEmpty, "a'b", "(Length (c) = 0)")]
        [InlineData(typeof(string), Op.Equals, "a'b", "(c = 'a''b')")]
        [InlineData(typeof(string), Op.GreaterThan, "a'b", "(c > 'a''b')")]
        [InlineData(typeof(string), Op.GreaterThanOrEquals, "a'b", "(c >= 'a''b')")]
        [InlineData(typeof(string), Op.LessThan, "a'b", "(c < 'a''b')")]
        [InlineData(typeof(string), Op.LessThanOrEquals, "a'b", "(c <= 'a''b')")]
        [InlineData(typeof(string), Op.Like, "a'b", "(c like '*a''b*')")]
        [InlineData(typeof(string), Op.NotEmpty, "a'b", "(Length (c) > 0)")]
        [InlineData(typeof(string), Op.NotEquals, "a'b", "(c != 'a''b')")]
        [InlineData(typeof(string), Op.NotLike, "a'b", "(not (c like '*a''b*'))")]
        [InlineData(typeof(DateTime), Op.Equals, "1\"2", "(c = DateTime (\"1\"\"2\"))")]
        [InlineData(typeof(DateTime), Op.IsEmpty, "", "c is null")]
        [InlineData(typeof(DateTime), Op.NotEmpty, "", "c is not null")]
        [InlineData(typeof(int), Op.LessThan, "5", "(c < 5)")]
        public void ConvertFilterToSqlExpression_GivesSqlExpression(Type type, Op op, string value, string expected)
        {
            Assert.Equal(expected, CrystalFormulaHelper.ConvertFilterToSqlExpression("c", Filter(type, op, value)));
        }

        /// <summary>
        /// An int column with a value that does not read as a number is refused in both syntaxes
        /// with ArgumentException.
        /// </summary>
        [Fact]
        public void NumericColumn_RefusesValueThatIsNotNumberOrBoolean()
        {
            ReportFilterField filter = Filter(typeof(int), Op.Equals, "abc");
            Assert.Throws<ArgumentException>(() => CrystalFormulaHelper.ConvertFormulaToCrystalSyntax("c", filter));
            Assert.Throws<ArgumentException>(() => CrystalFormulaHelper.ConvertFilterToSqlExpression("c", filter));
        }

        /// <summary>
        /// Or and And become the keyword with one space on each side, ready to sit between two
        /// conditions.
        /// </summary>
        [Theory]
        [InlineData(Op.Or, " OR ")]
        [InlineData(Op.And, " AND ")]
        public void ConvertJoinToCrystalSyntax_GivesJoin(Op join, string expected)
        {
            Assert.Equal(expected, CrystalFormulaHelper.ConvertJoinToCrystalSyntax(Filter(typeof(string), join, "x")));
        }

        [Fact]
        public void ConvertJoinToCrystalSyntax_RefusesOtherJoin()
        {
            // Any other operator used as a join throws ReportingException, whose Code is the
            // InvalidJoinOperator value.
            ReportingException ex = Assert.Throws<ReportingException>(
                () => CrystalFormulaHelper.ConvertJoinToCrystalSyntax(Filter(typeof(string), Op.Equals, "x")));
            Assert.Equal((int)ReportingErrorCode.InvalidJoinOperator, ex.Code);
        }
    }
}
