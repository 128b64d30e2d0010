/*
 * Tests MiscUtils on several topics: error text and the error message box, enum descriptions, list
 * and conversion helpers, and settings files in a temporary folder. It also covers empty-value and
 * type checks, file associations read from the registry, file icons and bounded stream copying.
 * The association test checks one lookup before it writes registry keys and checks again after.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using pribenix.Utilities.Classes;
using Xunit;

namespace pribenix.Utilities.Tests {
    public class MiscUtilsTests {

        #region Errors

        [Fact]
        public void ShowErrorShowsAllMessages() {
            Exception error = new Exception("Could not save.", new Exception("Disk full.", new Exception("Sector 7.")));
            string expected = "Could not save." + Environment.NewLine + "Details: Disk full." + Environment.NewLine + "Details: Sector 7.";
            // Each inner exception adds a line prefixed with Details:, down the whole chain, here
            // two levels deep.
            Assert.Equal(expected, error.GetErrorString());

            string caption = null, shown = null;
            // ShowError blocks in a modal box, so a timer started beforehand ticks inside that
            // box's message loop, reads its caption and text, and closes it so ShowError can
            // return.
            Timer timer = new Timer { Interval = 200 };
            timer.Tick += (sender, e) => {
                // The last open form is taken as the box, and the timer keeps ticking until one
                // exists.
                Form box = Application.OpenForms.Cast<Form>().LastOrDefault();
                if (box != null) {
                    timer.Stop();
                    caption = box.Text;
                    // Mono's message box keeps its text in this field.
                    shown = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                    box.Close();
                }
            };
            timer.Start();
            MiscUtils.ShowError(error);
            timer.Dispose();
            Assert.Equal("Fehler", caption);
            Assert.Equal(expected, shown);
        }

        #endregion

        #region Enums, lists, conversion

        private enum Level {
            [Description("Niedrig")] Low,
            High,
        }

        [Fact]
        public void EnumDescriptions() {
            Assert.Equal("Niedrig", Level.Low.GetEnumDesc());
            Assert.Equal("High", Level.High.GetEnumDesc());
            // Descriptions match regardless of case, and members without a Description attribute
            // match by name.
            Assert.Equal(Level.Low, MiscUtils.GetEnumFromDesc("niedrig", typeof(Level)));
            Assert.Equal(Weekday.Sunday, MiscUtils.GetEnumFromDesc("Sunday", typeof(Weekday)));
            Assert.Equal(7, (int)Weekday.Sunday);
            // Text that matches no member gives null rather than an exception.
            Assert.Null(MiscUtils.GetEnumFromDesc("Fifth", typeof(Quarter)));
        }

        [Fact]
        public void AddExAddsOnce() {
            List<string> list = new List<string>();
            list.AddEx("a");
            list.AddEx("b");
            list.AddEx("a");
            Assert.Equal(new[] { "a", "b" }, list);
        }

        [Fact]
        public void ToConvertsItems() {
            // Each item is converted from its own type (string, long or double), and a non-numeric
            // string throws FormatException.
            Assert.Equal(new[] { 1, 2, 3 }, new object[] { "1", 2L, 3.0 }.To<int>());
            Assert.Throws<FormatException>(() => new[] { "x" }.To<int>());
        }

        #endregion

        #region Settings files

        [Fact]
        public void SettingsFileMissingOrBroken() {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string file = Path.Combine(dir, "sub", "settings.xml");
            try {
                // A missing file yields a new default instance, not null or an exception.
                Assert.Equal(0, MiscUtils.DeserializeFile<Settings>(file).Count);
                // The sub folder does not exist yet, so SerializeFile is expected to create it.
                MiscUtils.SerializeFile(file, new Settings { Name = "n", Count = 2 });
                Assert.Equal(2, MiscUtils.DeserializeFile<Settings>(file).Count);
                File.WriteAllText(file, "not xml");
                // Unparsable content also gives a default instance, and for a value type it gives
                // default(T), 0 for int.
                Settings broken = MiscUtils.DeserializeFile<Settings>(file);
                Assert.Null(broken.Name);
                Assert.Equal(0, MiscUtils.DeserializeFile<int>(file));
            }
            finally {
                Directory.Delete(dir, true);
            }
        }

        #endregion

        #region Empty values

        [Fact]
        public void EmptyValueRules() {
            Assert.True(((object)null).IsNull());
            Assert.True(DBNull.Value.IsNull());
            // Zero counts as empty unless the second argument is false, and decimal zero is empty
            // by default.
            Assert.True(MiscUtils.IsNullOrEmpty(0));
            Assert.False(MiscUtils.IsNullOrEmpty(0, false));
            Assert.False(MiscUtils.IsNullOrEmpty(0.0, false));
            Assert.True(MiscUtils.IsNullOrEmpty(0.0m));
            Assert.True(" ".IsNullOrEmpty());
            Assert.False("a".IsNullOrEmpty());
            Assert.True(MiscUtils.IsEmpty(DateTime.MinValue));
            Assert.True(MiscUtils.IsEmpty(DateUtils.MIN_DATE));
            Assert.False(MiscUtils.IsEmpty(new DateTime(2024, 1, 1)));
            Assert.True(MiscUtils.IsEmpty(new byte[0]));
            Assert.False(MiscUtils.IsEmpty(true));
            Assert.True(MiscUtils.IsNullOrEmpty(new object[0]));
            Assert.True(MiscUtils.IsNullOrEmpty((object[])null));
            Assert.False(MiscUtils.IsNullOrEmpty(new object[] { 1 }));
            // byte counts as an integer type and float as a decimal type, while char is not a
            // string type.
            Assert.True(MiscUtils.TypeIsInt(typeof(byte)) && MiscUtils.TypeIsDecimal(typeof(float)) && MiscUtils.TypeIsBlob(typeof(byte[])));
            Assert.False(MiscUtils.TypeIsInt(typeof(double)) || MiscUtils.TypeIsString(typeof(char)) || MiscUtils.TypeIsBool(typeof(int)) || MiscUtils.TypeIsDateTime(typeof(string)));
        }

        #endregion

        #region File associations and icons

        /// <summary>
        /// Sets the default value of a subkey of HKEY_CLASSES_ROOT, creating the subkey when
        /// absent.
        /// </summary>
        private static void register(string key, string value) {
            using (RegistryKey created = Registry.ClassesRoot.CreateSubKey(key)) {
                created.SetValue("", value);
            }
        }

        [Fact]
        public void ApplicationForExtension() {
            // With no text file association the fallback ends with null.
            Assert.Null(MiscUtils.GetApplication(".unknown"));
            register(".txt", "txtfile");
            register("txtfile\\DefaultIcon", "/bin/ls,0");
            register(".cfg", "cfgfile");
            register("cfgfile\\CurVer", "cfgfile.2");
            register("cfgfile.2\\DefaultIcon", "/bin/cat,1");

            // Trace: TXT is matched as .txt, which names txtfile, whose DefaultIcon is /bin/ls,0;
            // the icon index after the comma is dropped.
            Assert.Equal("/bin/ls", MiscUtils.GetApplication("TXT"));
            Assert.Equal("/bin/ls", MiscUtils.GetApplication(".unknown"));
            // cfgfile has a CurVer key, so the DefaultIcon is read from cfgfile.2 instead.
            Assert.Equal("/bin/cat", MiscUtils.GetApplication(".cfg"));
            Assert.NotNull(MiscUtils.GetIcon("cfg"));
        }

        [Fact]
        public void FileIconFromShell() {
            using (System.Drawing.Image image = MiscUtils.GetFileIcon(".txt")) {
                Assert.Equal(new System.Drawing.Size(16, 16), image.Size);
            }
        }

        #endregion

        #region Streams

        [Fact]
        public void CopyToUpToLimit() {
            byte[] data = Enumerable.Range(0, 3000).Select(i => (byte)i).ToArray();
            MemoryStream target = new MemoryStream();
            // With a limit of 1500, only the first 1500 of the 3000 bytes are copied, and the
            // number copied is returned.
            Assert.Equal(1500, MiscUtils.CopyTo(new MemoryStream(data), target, 1500));
            Assert.Equal(data.Take(1500), target.ToArray());

            target = new MemoryStream();
            Assert.Equal(3000, MiscUtils.CopyTo(new MemoryStream(data), target));
            Assert.Equal(data, target.ToArray());
            Assert.Throws<ArgumentNullException>(() => MiscUtils.CopyTo(null, target));
        }

        #endregion
    }
}
