/*
 * Runs xUnit tests against BaseUtils and its extension methods: path and format helpers, starting
 * processes, settings files in the application data folder, e-mail validation, environment checks,
 * exception text, CSV export and import of DataTables, and access to Windows Forms controls and
 * open forms. Tests that create directories remove them in finally blocks. The form test depends
 * on the order in which a form is shown and closed.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using pribenix.Utilities.Classes;
using Xunit;

// Windows Forms, the registry and the process environment are shared, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace pribenix.Utilities.Tests {
    public class BaseUtilsTests {

        #region Strings, processes, environment

        [Fact]
        public void AddBackslashAndPopulate() {
            // AddBackslash is expected to trim surrounding spaces, append a backslash only when
            // none ends the text, and turn null or blank input into an empty string.
            Assert.Equal("a\\b\\", "a\\b".AddBackslash());
            Assert.Equal("a\\", " a\\ ".AddBackslash());
            Assert.Equal("", ((string)null).AddBackslash());
            Assert.Equal("", "  ".AddBackslash());
            Assert.Equal("x=1", "{0}={1}".Populate("x", 1));
        }

        [Fact]
        public void StartProcessReturnsNullOrTheError() {
            // Success is reported as null and failure as a non-null value, so a missing program
            // must give non-null instead of throwing.
            Assert.Null(BaseUtils.StartProcess("echo", "hi"));
            Assert.Null(BaseUtils.NavigateUrl("echo"));
            Assert.NotNull(BaseUtils.StartProcess("/no/such/program"));
            Assert.NotNull(BaseUtils.NavigateUrl("/no/such/program"));
        }

        [Fact]
        public void SettingsFileInAppDataDirectory() {
            string company = "TestCo" + Guid.NewGuid().ToString("N");
            string file = BaseUtils.CreateAppDataDirectorySettingsFile(company, "Prod", "settings.xml", false);
            try {
                string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                Assert.Equal(appData.AddBackslash() + company + "\\Prod\\settings.xml", file);
                Assert.True(Directory.Exists(BaseUtils.GetAppDataDirectory(company, "Prod", false)));

                MiscUtils.SerializeFile(file, new Settings { Name = "n", Count = 3 });
                Settings read = MiscUtils.DeserializeFile<Settings>(file);
                Assert.Equal("n", read.Name);
                Assert.Equal(3, read.Count);
            }
            finally {
                // Recursively removes the directory returned for the company with an empty product
                // name, so the settings file goes even if an assertion failed.
                Directory.Delete(BaseUtils.GetAppDataDirectory(company, "", false), true);
            }
        }

        [Fact]
        public void ValidateEmailAddress() {
            Assert.True(BaseUtils.ValidateEmailAddress("john.doe@mail.example.com"));
            // Bracketed IP literals count as valid domains, while an address without @ or with a
            // dotless domain does not.
            Assert.True(BaseUtils.ValidateEmailAddress("a@[10.0.0.1]"));
            Assert.False(BaseUtils.ValidateEmailAddress(""));
            Assert.False(BaseUtils.ValidateEmailAddress("john.doe.example.com"));
            Assert.False(BaseUtils.ValidateEmailAddress("john@example"));
        }

        [Fact]
        public void WhereItRuns() {
            Assert.Equal(Environment.UserName == "root", BaseUtils.IsElevated());
            Assert.False(BaseUtils.InIde());
            Assert.False(MiscUtils.IsDesignMode());
        }

        [Fact]
        public void GetFullMessageAddsInnerMessage() {
            Assert.Equal("outer" + Environment.NewLine + "inner", new Exception("outer", new Exception("inner")).GetFullMessage());
            Assert.Equal("outer", new Exception("outer").GetFullMessage());
        }

        #endregion

        #region CSV

        [Fact]
        public void CsvRoundTrip() {
            DataTable table = new DataTable();
            table.Columns.Add("Id", typeof(int));
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("Active", typeof(bool));
            table.Rows.Add(1, "one", true);
            table.Rows.Add(2, "two", false);
            table.Rows.Add(3, "gone", true).Delete();

            string csv = table.ToCsv();
            // The header holds Name|FullTypeName pairs joined by semicolons, and booleans are
            // written as 1 or 0.
            Assert.StartsWith("Id|System.Int32;Name|System.String;Active|System.Boolean" + Environment.NewLine + "1;one;1", csv);

            DataTable read = BaseUtils.GetDataTableFromCsv(csv);
            // Column types are rebuilt from the header, so the bool column comes back as bool from
            // the text 1 or 0.
            Assert.Equal(new[] { typeof(int), typeof(string), typeof(bool) }, new[] { read.Columns[0].DataType, read.Columns[1].DataType, read.Columns[2].DataType });
            Assert.Equal(2, read.Rows.Count);
            Assert.Equal(new object[] { 2, "two", false }, read.Rows[1].ItemArray);

            // Nulls in date and double columns are written as empty text and read back as nulls.
            DataTable empty = new DataTable();
            empty.Columns.Add("Day", typeof(DateTime));
            empty.Columns.Add("Price", typeof(double));
            empty.Rows.Add(DBNull.Value, DBNull.Value);
            Assert.Equal(new object[] { DBNull.Value, DBNull.Value }, BaseUtils.GetDataTableFromCsv(empty.ToCsv()).Rows[0].ItemArray);
        }

        [Fact]
        public void CsvReaderRules() {
            string csv = "Id|System.Int32;Flag|System.Boolean;Text|No.Such.Type\r\nx;True;a\n\n1;0;b;extra\r7\n";
            DataTable read = BaseUtils.GetDataTableFromCsv(csv);
            // Unknown types become string, bad integers 0, short lines keep defaults and long lines
            // are skipped.
            Assert.Equal(typeof(string), read.Columns["Text"].DataType);
            // Trace: 'x;True;a' gives Id 0; the blank line adds nothing; '1;0;b;extra' has four
            // fields and is dropped; the lone \r still ends a line, so '7' becomes its own row
            // with two nulls.
            Assert.Equal(2, read.Rows.Count);
            Assert.Equal(new object[] { 0, true, "a" }, read.Rows[0].ItemArray);
            Assert.Equal(new object[] { 7, DBNull.Value, DBNull.Value }, read.Rows[1].ItemArray);
        }

        #endregion

        #region Forms

        [Fact]
        public void SetTextAndProperties() {
            // Properties are addressed by name, and GetProperty hands back the boxed value, hence
            // the comparison with int 5.
            using (TextBox box = new TextBox()) {
                box.SetText("hello");
                Assert.Equal("hello", box.Text);
                box.SetProperty("MaxLength", 5);
                Assert.Equal(5, box.GetProperty("MaxLength"));
                Assert.Equal("hello", box.GetProperty("Text"));
            }
        }

        [Fact]
        public void FormTitleFromMainForm() {
            using (MainForm main = new MainForm { Text = "Main title", Icon = SystemIcons.Application })
            using (Form other = new Form { Text = "other" }) {
                // A form that was created but never shown is not among the open forms, and
                // adapting from its type leaves the target unchanged.
                Assert.Null(BaseUtils.GetOpenFormByType(typeof(MainForm)));
                BaseUtils.AdaptFormTitleValues(typeof(MainForm), other);
                Assert.Equal("other", other.Text);

                main.Show();
                Assert.Same(main, BaseUtils.GetOpenFormByType(typeof(MainForm)));
                // Once main is shown, its title text and the very same Icon instance are copied to
                // the other form.
                BaseUtils.AdaptFormTitleValues(typeof(MainForm), other);
                Assert.Equal("Main title", other.Text);
                Assert.Same(main.Icon, other.Icon);
                main.Close();
            }
        }

        /// <summary>
        /// A private Form subclass gives a type no other form in this test has, so a lookup by type
        /// can find only main.
        /// </summary>
        private class MainForm : Form {
        }

        #endregion
    }

    /// <summary>
    /// Carries a string and an int through the serialize and deserialize tests in both
    /// BaseUtilsTests and MiscUtilsTests.
    /// </summary>
    public class Settings {
        public string Name { get; set; }
        public int Count { get; set; }
    }
}
