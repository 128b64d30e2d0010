/*
 * Static helpers for a WinForms program: path and format string extensions, process launching that
 * returns its exception instead of throwing, application data folders, an e-mail pattern check, an
 * administrator check and exception message joining. ToCsv writes a DataTable as
 * semicolon-separated text whose header carries each column's name and type, and
 * GetDataTableFromCsv rebuilds a table from that text through its two private helpers. The
 * remaining members set control text or properties by reflection and copy an open form's title and
 * icon onto another form.
 */
using System.Diagnostics;
using System.Data;
using System.Reflection;
using System.Windows.Forms;
using System.IO;
using System;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Drawing;

namespace pribenix.Utilities.Classes {
    public static class BaseUtils {

        #region Comon functions

        public static bool InIde() {
            return Debugger.IsAttached;
        }

        /// <summary>
        /// Trims first, so null, empty or whitespace-only input yields an empty string rather than
        /// a lone backslash. Example: " C:\Data " gives "C:\Data\", while "C:\Data\" is returned
        /// unchanged.
        /// </summary>
        public static string AddBackslash(this string value) {
            if (value != null) {
                value = value.Trim();
                if (value.Length > 0) {
                    if (value.Substring(value.Length - 1) == "\\") {
                        return value;
                    }
                    else {
                        return value + "\\";
                    }
                }
            }
            return String.Empty;
        }

        /// <summary>
        /// Wraps string.Format, so placeholders {0}, {1} take args in order and literal braces must
        /// be doubled.
        /// </summary>
        public static string Populate(this string value, params Object[] args) {
            return string.Format(value, args);
        }

        /// <summary>
        /// Appends text after the separator; an empty value gives the text alone.
        /// </summary>
        public static string Add(this string value, string text, string separator) {
            if (string.IsNullOrEmpty(value)) {
                return text;
            }
            return value + separator + text;
        }

        public static Exception NavigateUrl(string url) {
            return StartProcess(url);
        }

        public static Exception StartProcess(string process) {
            return StartProcess(process, String.Empty);
        }

        /// <summary>
        /// Null means Process.Start succeeded; otherwise the caught exception is returned for the
        /// caller to report.
        /// </summary>
        public static Exception StartProcess(string process, string arguments) {
            try {
                Process.Start(process, arguments);
                return null;
            }
            catch (Exception ex) {
                return ex;
            }
        }

        #endregion

        #region AppDataDirectories

        /// <summary>
        /// Only builds the path: the per-user roaming folder, or with allUsers the common folder,
        /// then company and product subfolders each ending in a backslash. A null or empty name
        /// drops its level, e.g. names c and an empty string give the base folder plus c\.
        /// </summary>
        public static string GetAppDataDirectory(string companyName, string productName, bool allUsers) {
            Environment.SpecialFolder specialFolder = Environment.SpecialFolder.ApplicationData;
            if (allUsers) {
                specialFolder = Environment.SpecialFolder.CommonApplicationData;
            }

            string directory = Environment.GetFolderPath(specialFolder);

            directory = directory.AddBackslash() + companyName.AddBackslash() + productName.AddBackslash();
            return directory;
        }

        /// <summary>
        /// Returns the empty string instead of a path when creation fails; a folder that already
        /// exists is not an error.
        /// </summary>
        public static string CreateAppDataDirectory(string companyName, string productName, bool allUsers) {
            string directory = GetAppDataDirectory(companyName, productName, allUsers);
            try {
                Directory.CreateDirectory(directory);
            }
            catch {
                directory = string.Empty;
            }
            return directory;
        }

        /// <summary>
        /// No separator is added because the folder already ends in a backslash; if creation failed
        /// the result is the bare file name.
        /// </summary>
        public static string CreateAppDataDirectorySettingsFile(string companyName, string productName, string fileName, bool allUsers) {
            return CreateAppDataDirectory(companyName, productName, allUsers) + fileName;
        }

        #endregion

        #region E-Mail Utils

        /// <summary>
        /// The pattern takes a local part of letters, digits, '_', '-' or '.', then dotted domain
        /// labels or a bracketed three-number prefix, and must end in 2 to 4 letters or 1 to 3
        /// digits with an optional ']'; text with no dot after the '@' never matches.
        /// </summary>
        public static bool ValidateEmailAddress(string inputEmail) {
            if (!String.IsNullOrEmpty(inputEmail)) {
                String strRegex = @"^([a-zA-Z0-9_\-\.]+)@((\[[0-9]{1,3}" + @"\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\.)+))" + @"([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$";

                Regex re = new Regex(strRegex);
                if (re.IsMatch(inputEmail))
                    return (true);
            }
            return (false);
        }

        #endregion

        #region IsElevated

        /// <summary>
        /// Under User Account Control a non-elevated process of an administrator is not in the
        /// role, so this reports false for it.
        /// </summary>
        public static bool IsElevated() {
            WindowsIdentity id = WindowsIdentity.GetCurrent();
            WindowsPrincipal p = new WindowsPrincipal(id);
            return p.IsInRole(WindowsBuiltInRole.Administrator);
        }

        #endregion

        #region ErrorHandling

        /// <summary>
        /// Only the first inner exception is added, on a new line; an inner message that is empty
        /// or whitespace-only adds nothing. GetErrorString in MiscUtils follows the whole chain
        /// instead.
        /// </summary>
        public static string GetFullMessage(this Exception exception) {
            string message = exception.Message;
            if (exception.InnerException != null && !exception.InnerException.Message.IsNullOrEmpty()) {
                message = message.Add(exception.InnerException.Message, Environment.NewLine);
            }
            return message;
        }

        #endregion

        #region DataTable

        /// <summary>
        /// The header comes from each type's full name, e.g. "Id|System.Int32;Done|System.Boolean".
        /// Each following line holds one row's values in column order, and every line, the last
        /// included, ends with a newline. Deleted rows are skipped because their current values
        /// cannot be read.
        /// </summary>
        public static string ToCsv(this DataTable table) {
            string line = string.Empty;
            string result = string.Empty;

            foreach (DataColumn column in table.Columns) {
                line += line.Equals(string.Empty) ? line : ";";
                line += column.ColumnName + "|" + column.DataType.ToString();
            }
            result += line + Environment.NewLine;

            foreach (DataRow row in table.Rows) {
                if (row.RowState != DataRowState.Deleted) {
                    line = string.Empty;
                    foreach (DataColumn column in table.Columns) {
                        object val = row[column.ColumnName];

                        // Booleans become 1 or 0 so addDataRowByCsvLine can read them with
                        // int.TryParse; a DBNull value prints as empty and becomes 0.
                        if (column.DataType == typeof(bool)) {
                            if (string.IsNullOrEmpty(val.ToString())) {
                                val = 0;
                            }
                            else {
                                val = (bool.Parse(val.ToString())) ? 1 : 0;
                            }
                        }

                        // Ordinal 0 marks the first column, so no separator precedes it.
                        line += ((column.Ordinal == 0) ? "" : ";");
                        line += val.ToString();
                    }
                    result += line + Environment.NewLine;
                }
            }
            return result;
        }

        /// <summary>
        /// Empty content yields the table with no columns and no rows.
        /// </summary>
        public static DataTable GetDataTableFromCsv(string content) {
            DataTable result = new DataTable();
            result.TableName = "FromCsv";

            // CR LF is replaced before lone LF and CR, so text with any line ending style splits
            // into the same lines.
            content = content.Replace(Environment.NewLine, "Þ");
            content = content.Replace("\n", "Þ");
            content = content.Replace("\r", "Þ");

            // Blank lines, such as the one after the last line break, are dropped and add no row.
            string[] lines = content.Split(new char[] { 'Þ' }, StringSplitOptions.RemoveEmptyEntries);
            for (var i = 0; i < lines.Length; i++) {
                string line = lines[i];
                string[] fieldValues = line.Split(new char[] { ';' });

                //Create the DataColumns
                if (i == 0) {
                    createDataColumnsByCsvLine(ref result, fieldValues);
                }
                else {
                    addDataRowByCsvLine(ref result, fieldValues);
                }
            }

            return result;
        }

        /// <summary>
        /// Each entry splits at '|' into name and type name; Type.GetType resolves core names such
        /// as System.Int32, and a missing or unresolved type leaves the column typed as string.
        /// Existing columns are cleared first.
        /// </summary>
        private static void createDataColumnsByCsvLine(ref DataTable table, string[] columns) {
            table.Columns.Clear();
            if (columns.Length > 0) {
                foreach (string column in columns) {
                    string[] info = column.Split(new char[] { '|' });
                    Type coltype = null;

                    if (info.Length > 0) {
                        if (info.Length > 1) {
                            coltype = Type.GetType(info[1]);
                        }

                        if (coltype == null) {
                            table.Columns.Add(info[0]);
                        }
                        else {
                            table.Columns.Add(info[0], coltype);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fields map to columns by position, not by name. A line with more fields than columns is
        /// dropped; a shorter one fills only the leading columns.
        /// </summary>
        private static void addDataRowByCsvLine(ref DataTable table, string[] lineValues) {
            if (lineValues.Length > 0 && lineValues.Length <= table.Columns.Count) {
                DataRow row = table.NewRow();
                int numericValue = 0;
                for (int i = 0; i < lineValues.Length; i++) {
                    // Any integer other than 0 gives true, so "1" is true and "0" false;
                    // non-numeric text such as True is left to the column's own conversion.
                    if (table.Columns[i].DataType == typeof(bool)) {
                        if (string.IsNullOrEmpty(lineValues[i])) {
                            row[i] = false;
                        }
                        else {
                            if (int.TryParse(lineValues[i], out numericValue)) {
                                row[i] = (numericValue == 0) ? false : true;
                            }
                            else {
                                row[i] = lineValues[i];
                            }
                        }
                    }
                    else if (table.Columns[i].DataType == typeof(int)) {
                        if (string.IsNullOrEmpty(lineValues[i])) {
                            row[i] = 0;
                        }
                        else {
                            if (int.TryParse(lineValues[i], out numericValue)) {
                                row[i] = numericValue;
                            }
                            else {
                                row[i] = 0;
                            }
                        }
                    }
                    else if (string.IsNullOrEmpty(lineValues[i]) && table.Columns[i].DataType != typeof(string)) {
                        // An empty field in any other typed column, as ToCsv writes a null, is
                        // read back as null.
                        row[i] = DBNull.Value;
                    }
                    else {
                        // The column converts the text to its type; text that does not convert
                        // throws.
                        row[i] = lineValues[i];
                    }
                }
                table.Rows.Add(row);
            }
        }

        #endregion

        #region Cross-Thread workaround

        /// <summary>
        /// HeaderText is set by reflection only when the runtime type is exactly
        /// DataGridViewColumn; otherwise Text is assigned directly.
        /// </summary>
        public static void SetText(this Control control, String text) {
            Type controlType = control.GetType();

            if (controlType.Equals(typeof(DataGridViewColumn))) {
                control.SetProperty("HeaderText", text);
            }
            else {
                control.Text = text;
            }
        }

        /// <summary>
        /// Resolves the property by name at runtime through InvokeMember; a name with no such
        /// property throws.
        /// </summary>
        public static Object GetProperty(this Object obj, String propertyName) {
            return obj.GetType().InvokeMember(
              propertyName,
              BindingFlags.GetProperty,
              null,
              obj,
              null
            );
        }

        public static void SetProperty(this Object obj, String propertyName, Object newValue) {
            obj.GetType().InvokeMember(
              propertyName,
              BindingFlags.SetProperty,
              null,
              obj,
              new object[] { newValue }
            );
        }

        #endregion

        #region FormTitle button handling

        public static void AdaptFormTitleValues(Type mainFormType, Form targetForm) {
            Form mainForm = GetOpenFormByType(mainFormType);
            if (mainForm != null) {
                targetForm.Icon = mainForm.Icon;
                targetForm.Text = mainForm.Text;
            }
        }

        /// <summary>
        /// Matches the exact runtime type, so forms derived from formType are not found; the first
        /// match in OpenForms order is returned, or null.
        /// </summary>
        public static Form GetOpenFormByType(Type formType) {
            for (int i = 0; i < Application.OpenForms.Count; i++) {
                if (Application.OpenForms[i] != null && Application.OpenForms[i].GetType().Equals(formType)) {
                    return Application.OpenForms[i];
                }
            }

            return null;
        }

        #endregion
    }
}
