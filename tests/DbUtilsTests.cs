/*
 * Tests the DataTable, DataRow and DataRowView extensions on a small table built by people():
 * column listing, deletion, copying, distinct enumeration, typed reads with empty defaults, key
 * lookups, XML round trips, filling non-null columns and date filter strings. Each test builds a
 * fresh table, so changes made in one test do not reach another.
 */
using System;
using System.Data;
using System.Linq;
using pribenix.Utilities.Classes;
using Xunit;

namespace pribenix.Utilities.Tests {
    public class DbUtilsTests {

        /// <summary>
        /// Builds four rows: Ids 0 to 3 come from the auto-increment column, rows 0 and 2 are
        /// identical, row 1 has an apostrophe in its name, and row 3 is null in every other column.
        /// </summary>
        private static DataTable people() {
            DataTable table = new DataTable("People");
            table.Columns.Add("Id", typeof(int)).AutoIncrement = true;
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("Score", typeof(double));
            table.Columns.Add("Born", typeof(DateTime));
            table.Rows.Add(null, "Ann", 1.5, new DateTime(2024, 5, 3, 14, 30, 0));
            table.Rows.Add(null, "O'Brien", 2.5, new DateTime(2024, 5, 4));
            table.Rows.Add(null, "Ann", 1.5, new DateTime(2024, 5, 3, 14, 30, 0));
            table.Rows.Add(null, null, null, null);
            return table;
        }

        #region DataTable

        [Fact]
        public void GetColumnNamesLeavesOutExpressionsAndAutoIncrements() {
            DataTable table = people();
            table.Columns.Add("Double", typeof(double), "Score * 2");
            // Without the flag both the auto-increment Id and the expression column are left out;
            // with it, only the expression column is.
            Assert.Equal(new[] { "Name", "Score", "Born" }, table.GetColumnNames(false));
            Assert.Equal(new[] { "Id", "Name", "Score", "Born" }, table.GetColumnNames(true));
        }

        [Fact]
        public void DeleteRowsCountsDeletedRows() {
            DataTable table = people();
            // Both Ann rows match, and since they were only added, deleting them takes them out of
            // Rows at once, leaving two.
            Assert.Equal(2, table.DeleteRows("Name = 'Ann'"));
            Assert.Equal(2, table.Rows.Count);
            Assert.Equal(0, table.DeleteRows("Name = 'Bob'"));
        }

        [Fact]
        public void CopyValuesBySameName() {
            DataTable target = new DataTable();
            target.Columns.Add("Name", typeof(string));
            target.Columns.Add("Other", typeof(string));
            DataRow row = target.NewRow();
            people().Rows[1].CopyValues(row);
            // Values are matched by column name: Name is copied, and Other has no source column,
            // so it stays DBNull.
            Assert.Equal(new object[] { "O'Brien", DBNull.Value }, row.ItemArray);
        }

        [Fact]
        public void EnumerateDistinctValues() {
            DataTable table = people();
            // Results are distinct and skip nulls: the two Ann rows give one entry and row 3 gives
            // none, while Id has no nulls and yields all four.
            Assert.Equal(new[] { "Ann", "O'Brien" }, table.Enumerate("Name"));
            Assert.Equal(new[] { 0, 1, 2, 3 }, table.EnumerateInt("Id"));
            Assert.Equal(new[] { 1.5, 2.5 }, table.EnumerateDouble("Score"));
            Assert.Equal(new[] { new DateTime(2024, 5, 3, 14, 30, 0), new DateTime(2024, 5, 4) }, table.EnumerateDateTime("Born"));
            Assert.Empty(table.Enumerate("Missing"));
        }

        #endregion

        #region Typed reads

        [Fact]
        public void TypedReadsGiveEmptyValueForNull() {
            DataTable table = new DataTable();
            foreach (Type type in new[] { typeof(bool), typeof(byte[]), typeof(int), typeof(string), typeof(double), typeof(decimal), typeof(float), typeof(DateTime) }) {
                table.Columns.Add(type.Name, type);
            }
            DateTime date = new DateTime(2024, 5, 3);
            table.Rows.Add(true, new byte[] { 1 }, 7, "s", 1.5, 2.5m, 3.5f, date);
            table.Rows.Add();

            // The full row is read through a DataRowView and the empty one, added with no values,
            // through a DataRow, so both receiver types are covered.
            DataRowView full = table.DefaultView[0];
            Assert.True(full.ToBool("Boolean"));
            Assert.Equal(new byte[] { 1 }, full.ToByteArray("Byte[]"));
            Assert.Equal(7, full.ToInt("Int32"));
            Assert.Equal("s", full.ToString("String"));
            Assert.Equal(1.5, full.ToDouble("Double"));
            Assert.Equal(2.5m, full.ToDecimal("Decimal"));
            Assert.Equal(3.5f, full.ToSingle("Single"));
            Assert.Equal(date, full.ToDateTime("DateTime"));

            DataRow empty = table.Rows[1];
            Assert.False(empty.ToBool("Boolean"));
            Assert.Empty(empty.ToByteArray("Byte[]"));
            Assert.Equal(0, empty.ToInt("Int32"));
            Assert.Equal("", empty.ToString("String"));
            Assert.Equal(0, empty.ToDouble("Double"));
            Assert.Equal(0, empty.ToDecimal("Decimal"));
            Assert.Equal(0, empty.ToSingle("Single"));
            Assert.Equal(DateUtils.MIN_DATE, empty.ToDateTime("DateTime"));
        }

        [Fact]
        public void GetValueOfFirstMatch() {
            DataTable table = people();
            Assert.Equal(1.5, table.GetValue<double>("Name", "Ann", "Score"));
            // The apostrophe in O'Brien must not break the lookup; the match is row 1.
            Assert.Equal(1, table.GetValue<int>("Name", "O'Brien", "Id"));
            // No match gives default(T): 0 here, and null for string on a table without columns.
            Assert.Equal(0, table.GetValue<int>("Name", "Bob", "Id"));
            Assert.Null(new DataTable().GetValue<string>("Name", "Ann", "Score"));
        }

        #endregion

        #region Xml and empty fields

        [Fact]
        public void XmlRoundTrip() {
            DataTable table = people();
            DataTable read = new DataTable();
            read.FromXml(table.ToXml());
            Assert.Equal("People", read.TableName);
            Assert.Equal(typeof(DateTime), read.Columns["Born"].DataType);
            Assert.Equal(4, read.Rows.Count);
            Assert.Equal(table.Rows[1].ItemArray, read.Rows[1].ItemArray);
        }

        private enum Color {
            Red = 1,
            Green = 2,
        }

        [Fact]
        public void PrepareNullFieldsFillsNonNullColumns() {
            DataTable table = new DataTable();
            // Every column except Nullable refuses DBNull, so the later Rows.Add would fail unless
            // PrepareNullFields filled them.
            foreach (Type type in new[] { typeof(int), typeof(string), typeof(DateTime), typeof(bool), typeof(decimal), typeof(byte[]), typeof(Color) }) {
                table.Columns.Add(type.Name, type).AllowDBNull = false;
            }
            table.Columns.Add("Nullable", typeof(string));
            DataRow row = table.NewRow();
            row.PrepareNullFields();
            // The enum column receives the int 1 of Red, its first member, because Color defines
            // no 0; Nullable keeps DBNull.
            Assert.Equal(new object[] { 0, "", DateUtils.MIN_DATE, false, 0m, new byte[0], (int)Color.Red, DBNull.Value }, row.ItemArray);
            table.Rows.Add(row);
            Assert.Equal(Color.Red, MiscUtils.GetEmptyValue(typeof(Color)));
            // A type with no empty value, such as Guid, gives DBNull.
            Assert.Equal(DBNull.Value, MiscUtils.GetEmptyValue(typeof(Guid)));
        }

        #endregion

        #region Find and date filters

        [Fact]
        public void FindByKeyOrValue() {
            DataTable table = people();
            Assert.Single(table.Find("Name", "O'Brien"));
            // Casting to object selects the value overload.
            Assert.Equal(2, table.Find("Name", (object)"Ann").Length);
            Assert.Equal(2, table.Find("Score", (object)1.5).Length);
            Assert.Equal(2, table.Find("Born", (object)new DateTime(2024, 5, 3, 14, 30, 0)).Length);
            // A null value matches the row whose Name is DBNull, which is row 3.
            Assert.Equal(3, table.Find("Name", (object)null).Single()["Id"]);
        }

        [Fact]
        public void DateFilters() {
            DateTime value = new DateTime(2024, 5, 3, 14, 30, 0);
            Assert.Equal("#05/03/2024#", value.GetDateFilter());
            Assert.Equal("#05/03/2024 14:30:00#", value.GetDateTimeFilter());
            // A day filter runs from midnight to the next midnight with a strict upper bound,
            // written as month/day/year.
            Assert.Equal("(Born >= #05/03/2024# AND Born < #05/04/2024#)", value.GetDateFilter("Born"));
            // Rows 0 and 2 fall on May 3. Row 1, at midnight of May 4, is excluded by the strict
            // bound.
            Assert.Equal(2, people().Select(value.GetDateFilter("Born")).Length);
            // DateTime.MaxValue has no next day, so the upper bound becomes the last second of
            // that day with <=.
            Assert.Equal("(Born >= #12/31/9999# AND Born <= #12/31/9999 23:59:59#)", DateTime.MaxValue.GetDateFilter("Born"));
        }

        #endregion
    }
}
