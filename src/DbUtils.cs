/*
 * Extension methods over ADO.NET DataTable, DataRow and DataRowView: column listing, filtered
 * deletion, copying values between rows, distinct value lists, null-tolerant typed reads, XML
 * round trips and building filter expressions. The typed reads turn DBNull into a fixed default
 * instead of throwing, and the Enumerate family collects each distinct non-null value once through
 * MiscUtils.AddEx. Filter text for DataTable.Select is assembled from strings, so string literals
 * are quoted with doubled apostrophes and dates are written in invariant #...# form by the
 * DateTime extensions at the end.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.Common;
using System.Globalization;
using System.Xml.Serialization;

using System.IO;

namespace pribenix.Utilities.Classes {
    public static class DbUtils {

        #region Datatable extensions

        /// <summary>
        /// Computed columns, those with a non-empty Expression, are always left out; auto-increment
        /// columns are left out only when includeAutoIncrements is false.
        /// </summary>
        public static string[] GetColumnNames(this DataTable table, bool includeAutoIncrements) {
            List<string> result = new List<string>();

            for (int i = 0; i < table.Columns.Count; i++) {
                DataColumn column = table.Columns[i];
                if (!column.AutoIncrement || includeAutoIncrements) {
                    if (column.Expression.IsNullOrEmpty()) {
                        result.Add(column.ColumnName);
                    }
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Delete marks rows Deleted, or removes rows still in the Added state outright; the count
        /// is the number of rows the filter matched. An empty filter matches every current row.
        /// </summary>
        public static int DeleteRows(this DataTable table, string select) {
            int deletedRows = 0;
            DataRow[] rows = table.Select(select);
            for (int i = rows.Length - 1; i >= 0; i--) {
                rows[i].Delete();
                deletedRows++;
            }

            return deletedRows;
        }

        #endregion

        #region DataRow

        /// <summary>
        /// Copies by column name, skipping source columns the destination table lacks; extra
        /// destination columns keep their values.
        /// </summary>
        public static void CopyValues(this DataRow source, DataRow destination) {
            if (source.Table != null && destination.Table != null) {
                foreach (DataColumn column in source.Table.Columns) {
                    if (destination.Table.Columns.Contains(column.ColumnName)) {
                        destination[column.ColumnName] = source[column];
                    }
                }
            }
        }

        public static List<string> Enumerate(this DataTable table, string fieldName) {
            // Select() with no filter returns the current rows, so rows marked Deleted are not
            // enumerated.
            return Enumerate(table.Select(), fieldName);
        }

        /// <summary>
        /// The column is looked up through the first row's table, so all rows must share it; an
        /// empty array or unknown field gives an empty list. Values keep first-seen order and AddEx
        /// drops repeats, e.g. A, B, A gives A, B.
        /// </summary>
        public static List<string> Enumerate(this DataRow[] rows, string fieldName) {
            List<string> result = new List<string>();
            if (rows.Length > 0) {
                DataColumn column = rows[0].Table.Columns[fieldName];
                if (column != null) {
                    foreach (DataRow row in rows) {
                        if (row[column] != DBNull.Value) {
                            result.AddEx(row[column].ToString());
                        }
                    }
                }
            }
            return result;
        }

        public static List<int> EnumerateInt(this DataTable table, string fieldName) {
            return EnumerateInt(table.Select(), fieldName);
        }

        /// <summary>
        /// Same pattern as Enumerate, with values converted by IntUtils.ToInt before repeats are
        /// dropped.
        /// </summary>
        public static List<int> EnumerateInt(this DataRow[] rows, string fieldName) {
            List<int> result = new List<int>();
            if (rows.Length > 0) {
                DataColumn column = rows[0].Table.Columns[fieldName];
                if (column != null) {
                    foreach (DataRow row in rows) {
                        if (row[column] != DBNull.Value) {
                            result.AddEx(IntUtils.ToInt(row[column]));
                        }
                    }
                }
            }
            return result;
        }

        public static List<double> EnumerateDouble(this DataTable table, string fieldName) {
            return EnumerateDouble(table.Select(), fieldName);
        }

        public static List<double> EnumerateDouble(this DataRow[] rows, string fieldName) {
            List<double> result = new List<double>();
            if (rows.Length > 0) {
                DataColumn column = rows[0].Table.Columns[fieldName];
                if (column != null) {
                    foreach (DataRow row in rows) {
                        if (row[column] != DBNull.Value) {
                            result.AddEx(IntUtils.ToDouble(row[column]));
                        }
                    }
                }
            }
            return result;
        }

        public static List<DateTime> EnumerateDateTime(this DataTable table, string fieldName) {
            return EnumerateDateTime(table.Select(), fieldName);
        }

        public static List<DateTime> EnumerateDateTime(this DataRow[] rows, string fieldName) {
            List<DateTime> result = new List<DateTime>();
            if (rows.Length > 0) {
                DataColumn column = rows[0].Table.Columns[fieldName];
                if (column != null) {
                    foreach (DataRow row in rows) {
                        if (row[column] != DBNull.Value) {
                            result.AddEx(DateUtils.ToDateTime(row[column]));
                        }
                    }
                }
            }
            return result;
        }

        #endregion

        #region DataRow/View Impl.

        /// <summary>
        /// DBNull reads as false; any other value goes through Convert.ToBoolean, so 1 gives true
        /// and the text "abc" throws.
        /// </summary>
        public static Boolean ToBool(this DataRow row, string columnName) {
            return (row[columnName] != DBNull.Value && Convert.ToBoolean(row[columnName]));
        }

        public static Boolean ToBool(this DataRowView row, string columnName) {
            return ToBool(row.Row, columnName);
        }

        /// <summary>
        /// DBNull gives an empty array; a value that is not a byte[] throws on the cast.
        /// </summary>
        public static byte[] ToByteArray(this DataRow row, string columnName) {
            if (row[columnName] != DBNull.Value) {
                return (byte[])row[columnName];
            }
            return new byte[0];
        }

        public static byte[] ToByteArray(this DataRowView row, string columnName) {
            return ToByteArray(row.Row, columnName);
        }

        /// <summary>
        /// DBNull gives 0; other values are converted, so a non-numeric string throws.
        /// </summary>
        public static int ToInt(this DataRow row, string columnName) {
            if (row[columnName] != DBNull.Value) {
                return Convert.ToInt32(row[columnName]);
            }
            return 0;
        }

        public static int ToInt(this DataRowView row, string columnName) {
            return ToInt(row.Row, columnName);
        }

        /// <summary>
        /// Unlike object.ToString it takes a column name; DBNull gives the empty string.
        /// </summary>
        public static string ToString(this DataRow row, string columnName) {
            if (row[columnName] != DBNull.Value) {
                return row[columnName].ToString();
            }
            return "";
        }

        public static string ToString(this DataRowView row, string columnName) {
            return ToString(row.Row, columnName);
        }

        public static Double ToDouble(this DataRow row, string columnName) {
            if (row[columnName] != DBNull.Value) {
                return Convert.ToDouble(row[columnName]);
            }
            return 0;
        }

        public static Double ToDouble(this DataRowView row, string columnName) {
            return ToDouble(row.Row, columnName);
        }

        public static Decimal ToDecimal(this DataRow row, string columnName) {
            if (row[columnName] != DBNull.Value) {
                return Convert.ToDecimal(row[columnName]);
            }
            return 0;
        }

        public static Decimal ToDecimal(this DataRowView row, string columnName) {
            return ToDecimal(row.Row, columnName);
        }

        public static Single ToSingle(this DataRow row, string columnName) {
            if (row[columnName] != DBNull.Value) {
                return Convert.ToSingle(row[columnName]);
            }
            return 0;
        }

        public static Single ToSingle(this DataRowView row, string columnName) {
            return ToSingle(row.Row, columnName);
        }

        /// <summary>
        /// DBNull maps to DateUtils.MIN_DATE, the same value MiscUtils.GetEmptyValue fills in and
        /// MiscUtils.IsEmpty treats as empty.
        /// </summary>
        public static DateTime ToDateTime(this DataRow row, string columnName) {
            if (row[columnName] != DBNull.Value) {
                return Convert.ToDateTime(row[columnName]);
            }
            return DateUtils.MIN_DATE;
        }

        public static DateTime ToDateTime(this DataRowView row, string columnName) {
            return ToDateTime(row.Row, columnName);
        }

        #endregion

        #region DataTable <-> Xml

        /// <summary>
        /// Builds a filter such as Code='a''b' for searchValue a'b, doubling apostrophes so the
        /// value stays one literal; a null searchValue searches for the empty string. The first
        /// match's valueField is converted with Convert.ChangeType, and a null table, a table
        /// without columns or no match gives default(T).
        /// </summary>
        public static T GetValue<T>(this DataTable table, string searchField, string searchValue, string valueField) {
            if (table != null && table.Columns.Count > 0) {
                DataRow[] rows = table.Select("{0}='{1}'".Populate(searchField, (searchValue ?? string.Empty).Replace("'", "''")));
                if (rows.Length > 0) {
                    return (T)Convert.ChangeType(rows[0][valueField], typeof(T));
                }
            }
            return default(T);
        }

        /// <summary>
        /// WriteSchema embeds the column definitions, so FromXml can restore column types and not
        /// just text.
        /// </summary>
        public static string ToXml(this DataTable table) {
            using (StringWriter sw = new StringWriter()) {
                table.WriteXml(sw, XmlWriteMode.WriteSchema);
                sw.Flush();
                return sw.ToString();
            }
        }

        /// <summary>
        /// Content written by ToXml carries the schema ReadXml uses to define the columns.
        /// </summary>
        public static void FromXml(this DataTable table, string content) {
            using (StringReader sr = new StringReader(content)) {
                table.ReadXml(sr);
            }
        }

        #endregion

        #region Populate empty fields

        /// <summary>
        /// Fills only columns that disallow DBNull and currently hold null or DBNull, using
        /// MiscUtils.GetEmptyValue, e.g. 0 for an integer or the empty string for text; nullable
        /// columns keep their nulls.
        /// </summary>
        public static void PrepareNullFields(this DataRow row) {
            if (row.Table == null) {
                throw new Exception("Row is not attached to a table!");
            }

            foreach (DataColumn column in row.Table.Columns) {
                if (!column.AllowDBNull && row[column].IsNull()) {
                    row[column] = MiscUtils.GetEmptyValue(column.DataType);
                }
            }
        }

        #endregion

        #region Extensions

        /// <summary>
        /// Quotes key as a string literal with doubled apostrophes; a null key searches for the
        /// empty string.
        /// </summary>
        public static DataRow[] Find(this DataTable table, string columnName, string key) {
            return table.Select(columnName + " = '" + (key ?? string.Empty).Replace("'", "''") + "'");
        }

        /// <summary>
        /// Null or DBNull becomes IS NULL. String columns get a quoted literal and DateTime columns
        /// a #...# literal; other types use value.ToString() as it is, e.g. Id = 5. A string
        /// argument binds to the other overload, so this one receives strings only when they are
        /// typed as object.
        /// </summary>
        public static DataRow[] Find(this DataTable table, string columnName, object value) {
            if (value == null || value == DBNull.Value) {
                return table.Select(columnName + " IS NULL");
            }

            Type type = table.Columns[columnName].DataType;

            if (type == typeof(string)) {
                value = "'{0}'".Populate(value.ToString().Replace("'", "''"));
            }
            else if (type == typeof(DateTime)) {
                value = ((DateTime)value).GetDateTimeFilter();
            }
            return table.Select(columnName + " = " + value);
        }

        #endregion

        #region DateTime Extensions

        /// <summary>
        /// The invariant short date pattern is month/day/year, the form DataTable filters read
        /// inside # marks.
        /// </summary>
        public static string GetDateFilter(this DateTime value) {
            return "#" + value.ToString("d", DateTimeFormatInfo.InvariantInfo) + "#";
        }

        /// <summary>
        /// Matches the whole calendar day as a half-open range up to the next day's start. On the
        /// last representable date AddDays(1) would throw, so that case uses an inclusive upper
        /// bound of 23:59:59 instead.
        /// </summary>
        public static string GetDateFilter(this DateTime value, string fieldName) {
            string result = "";
            if (value.Date == DateTime.MaxValue.Date) {
                result += "(" + fieldName + " >= " + GetDateFilter(value) + " AND " + fieldName + " <= " + GetDateTimeFilter(value.Date.AddHours(23).AddMinutes(59).AddSeconds(59)) + ")";
            }
            else {
                result += "(" + fieldName + " >= " + GetDateFilter(value) + " AND " + fieldName + " < " + GetDateFilter(value.AddDays(1)) + ")";
            }

            return result;
        }

        /// <summary>
        /// The invariant G pattern writes date and time to the second; fractions of a second are
        /// not written.
        /// </summary>
        public static string GetDateTimeFilter(this DateTime value) {
            return "#" + value.ToString("G", DateTimeFormatInfo.InvariantInfo) + "#";
        }

        #endregion
    }
}
