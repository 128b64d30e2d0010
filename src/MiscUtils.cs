/*
 * General helpers: error message display, enum description lookup, a distinct list add, XML file
 * serialization, type tests with per-type empty values, registry and shell lookups of file
 * associations and icons, and a bounded stream copy. GetEmptyValue and IsEmpty share the TypeIs
 * tests, so for integers, strings, dates and byte arrays the value filled in is also one IsEmpty
 * reports as empty. GetApplication feeds GetIcon, while GetFileIcon asks the shell directly
 * through SHGetFileInfo and the SHFILEINFO struct. The design-mode flag is computed once, when the
 * class is first used.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;
using System.Windows.Forms;
using System.ComponentModel;
using System.Reflection;
using System.IO;
using System.Xml.Serialization;
using System.Drawing;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace pribenix.Utilities.Classes {
    #region WINAPI Constants

    //Stuff needed to use the API
    public struct SHFILEINFO {
        /// <summary>
        /// hIcon receives the icon handle that GetFileIcon turns into an image and then destroys;
        /// the struct's marshalled size is passed as cbFileInfo.
        /// </summary>
        public IntPtr hIcon;
        public int iIcon;
        public uint dwAttributes;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)] public string szDisplayName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)] public string szTypeName;
    }

    #endregion

    public static class MiscUtils {

        #region Constants & Fields

        private const int SHGFI_ICON = 0x100;
        private const int SHGFI_SMALLICON = 0x1;
        private const int SHGFI_LARGEICON = 0x0;
        private const int FILE_ATTRIBUTE_NORMAL = 0x80;
        private const int SHGFI_USEFILEATTRIBUTES = 0x000000010;

        private static Boolean _isDesignMode = false;

        #endregion

        /// <summary>
        /// Runs once before first use: the flag is true when the hosting process is named devenv
        /// and never changes afterwards.
        /// </summary>
        static MiscUtils() {
            _isDesignMode = Process.GetCurrentProcess().ProcessName == "devenv";
        }

        public static Boolean IsDesignMode() {
            return _isDesignMode;
        }

        #region Error handling

        /// <summary>
        /// Messages of nested inner exceptions are appended recursively, each on a new line after
        /// "Details: ".
        /// </summary>
        public static string GetErrorString(this Exception value) {
            string message = value.Message;
            if (value.InnerException != null) {
                message += Environment.NewLine + "Details: " + GetErrorString(value.InnerException);
            }
            return message;
        }

        public static void ShowError(Exception ex) {
            ShowError(GetErrorString(ex));
        }

        /// <summary>
        /// Blocks until the user closes the box; the caption is fixed and the icon is the stop
        /// sign.
        /// </summary>
        public static void ShowError(string message) {
            MessageBox.Show(message, "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
        }

        #endregion

        #region Enum Extensions

        /// <summary>
        /// Returns the member's DescriptionAttribute text, else its name; a combined flag or
        /// undefined value has no matching field and falls back to ToString, e.g. "3" or "A, B".
        /// </summary>
        public static string GetEnumDesc(this Enum value) {
            FieldInfo fi = value.GetType().GetField(value.ToString());

            if (fi != null) {
                DescriptionAttribute[] attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);

                if (attributes.Length > 0)
                    return attributes[0].Description;
            }

            return value.ToString();
        }

        /// <summary>
        /// Compares lower-cased text, so matching ignores case and, through GetEnumDesc's fallback,
        /// also accepts member names; the first value in GetValues order wins and null means no
        /// match.
        /// </summary>
        public static Enum GetEnumFromDesc(string desc, Type enumType) {
            foreach (Enum value in Enum.GetValues(enumType))
                if (value.GetEnumDesc().ToLower().Equals(desc.ToLower()))
                    return value;

            return null;
        }

        #endregion

        #region Generic Collections Extensions

        /// <summary>
        /// Keeps the list free of duplicates using the type's default equality; each call scans the
        /// list, so adding n values costs on the order of n squared comparisons.
        /// </summary>
        public static void AddEx<T>(this List<T> list, T value) {
            if (!list.Contains(value)) {
                list.Add(value);
            }
        }

        #endregion

        #region Serialization

        /// <summary>
        /// A missing file or any read or deserialization failure falls through to a fresh value
        /// instead of throwing: default(T) for value types, since it is non-null, and new T() for
        /// reference types, e.g. 0 for int or a default-constructed object.
        /// </summary>
        public static T DeserializeFile<T>(string filename) where T : new() {
            if (File.Exists(filename)) {
                StreamReader reader = new StreamReader(filename);
                try {
                    XmlSerializer serializer = new XmlSerializer(typeof(T));
                    T value = (T)serializer.Deserialize(reader);
                    reader.Close();
                    return value;
                }
                catch {
                    reader.Close();
                }
            }
            if (default(T) != null) {
                return default(T);
            }
            return new T();
        }

        /// <summary>
        /// Creates the parent folder first; StreamWriter replaces any existing file, and the writer
        /// is closed even when serialization throws.
        /// </summary>
        public static void SerializeFile<T>(string file, T value) {
            DirectoryInfo dir = Directory.GetParent(file);
            if (!dir.Exists) {
                dir.Create();
            }

            StreamWriter writer = new StreamWriter(file);
            try {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                serializer.Serialize(writer, value);
            }
            finally {
                writer.Close();
            }
        }

        #endregion

        #region Object utils

        /// <summary>
        /// Maps a type to a non-null placeholder: 0 for integer, floating and decimal types, "" for
        /// strings, DateUtils.MIN_DATE, false, an empty byte array, or an enum's first value in
        /// GetValues order. The 0 is a boxed int in every numeric case. Any other type, and an enum
        /// with no members, stays DBNull.Value.
        /// </summary>
        public static object GetEmptyValue(Type type) {
            object value = DBNull.Value;

            if (TypeIsInt(type)) {
                value = 0;
            }
            else if (TypeIsString(type)) {
                value = "";
            }
            else if (TypeIsDateTime(type)) {
                value = DateUtils.MIN_DATE;
            }
            else if (TypeIsBool(type)) {
                value = false;
            }
            else if (TypeIsDecimal(type)) {
                value = 0;
            }
            else if (type == typeof(byte[])) {
                value = new byte[0];
            }
            else if (type.BaseType == typeof(Enum)) {
                Array values = Enum.GetValues(type);
                if (values.Length > 0) {
                    value = values.GetValue(0);
                }
            }

            return value;
        }

        /// <summary>
        /// Signed integers and byte are included; UInt16, UInt32 and UInt64 are not, so they get
        /// neither 0 from GetEmptyValue nor the zero test in IsEmpty.
        /// </summary>
        public static Boolean TypeIsInt(Type type) {
            return (type == typeof(Int16) || type == typeof(Int32) || type == typeof(Int64) || type == typeof(byte) || type == typeof(sbyte));
        }

        public static Boolean TypeIsString(Type type) {
            return (type == typeof(String));
        }

        public static Boolean TypeIsDateTime(Type type) {
            return (type == typeof(DateTime));
        }

        public static Boolean TypeIsDecimal(Type type) {
            return (type == typeof(Single) || type == typeof(Decimal) || type == typeof(double) || type == typeof(float));
        }

        public static Boolean TypeIsBool(Type type) {
            return (type == typeof(Boolean));
        }

        public static Boolean TypeIsBlob(Type type) {
            return (type == typeof(byte[]));
        }

        /// <summary>
        /// Extension form with zeroIsEmpty true, so numeric 0 counts as empty; DbUtils and
        /// BaseUtils call it on strings, where whitespace-only text counts as empty too.
        /// </summary>
        public static bool IsNullOrEmpty(this object value) {
            return IsNullOrEmpty(value, true);
        }

        public static bool IsNullOrEmpty(object value, bool zeroIsEmpty) {
            bool result = IsNull(value);
            if (!result) {
                result = IsEmpty(value, zeroIsEmpty);
            }
            return result;
        }

        public static bool IsNullOrEmpty(object[] value) {
            bool result = IsNull(value);
            if (!result) {
                result = value.Length == 0;
            }
            return result;
        }

        public static bool IsNull(this object value) {
            return (value == null || value == DBNull.Value);
        }

        public static bool IsEmpty(object value) {
            return IsEmpty(value, true);
        }

        /// <summary>
        /// Requires a non-null value because GetType is called on it; IsNullOrEmpty checks null
        /// first. Examples: " " and DateTime.MinValue are empty, 0L is empty only with zeroIsEmpty,
        /// and booleans and unknown types are never empty.
        /// </summary>
        public static bool IsEmpty(object value, bool zeroIsEmpty) {
            bool result = false;
            Type type = value.GetType();

            if (TypeIsInt(type) && zeroIsEmpty == true) {
                result = Convert.ToInt64(value) == 0;
            }
            else if (TypeIsString(type)) {
                result = (value.ToString().Trim().Equals(""));
            }
            else if (TypeIsDateTime(type)) {
                DateTime val = Convert.ToDateTime(value);
                result = (val == DateTime.MinValue || val.Equals(DateUtils.MIN_DATE));
            }
            else if (TypeIsDecimal(type) && zeroIsEmpty == true) {
                result = Convert.ToDouble(value).Equals(0.0);
            }
            else if (type == typeof(Byte[])) {
                result = (((Byte[])value).Length == 0);
            }

            return result;
        }

        /// <summary>
        /// Converts eagerly into a new list with Convert.ChangeType, so a failing element throws
        /// here rather than during later enumeration; e.g. the strings "1" and "2" to int give 1
        /// and 2.
        /// </summary>
        public static IEnumerable<TResult> To<TResult>(this IEnumerable values) {
            var list = new List<TResult>();
            var type = typeof(TResult);

            foreach (var item in values) {
                var result = (TResult)Convert.ChangeType(item, type);
                list.Add(result);
            }

            return list;
        }

        #endregion

        #region File Utils

        /// <summary>
        /// Follows HKEY_CLASSES_ROOT from the lower-cased .ext key to the file type's DefaultIcon,
        /// or through CurVer to a versioned type's DefaultIcon, and returns the part before the
        /// first comma, e.g. C:\x\app.exe,0 gives C:\x\app.exe.
        /// </summary>
        public static string GetApplication(string extension) {
            if (extension.StartsWith(".")) {
                extension = extension.Substring(1);
            }

            string filetype = (string)Registry.GetValue("HKEY_CLASSES_ROOT\\." + extension.ToLower(), "", "");
            // Registry.GetValue gives null for a missing key and the supplied "" for a missing
            // value, so both are tested.
            if (filetype == null || filetype == "") {
                // Unknown extensions fall back to the text file association; when txt itself has
                // no application, null is returned.
                return extension.ToLower() == "txt" ? null : GetApplication("txt");
            }

            //Lookup the default icon
            string app = (string)Registry.GetValue("HKEY_CLASSES_ROOT\\" + filetype + "\\DefaultIcon", "", "");

            if (app == null || app == "") {
                //look for current version
                string filetypeversion = (string)Registry.GetValue("HKEY_CLASSES_ROOT\\" + filetype + "\\CurVer", "", "");
                if (filetypeversion == null || filetypeversion == "") {
                    return extension.ToLower() == "txt" ? null : GetApplication("txt");
                }
                app = (string)Registry.GetValue("HKEY_CLASSES_ROOT\\" + filetypeversion + "\\DefaultIcon", "", "");
            }

            if (app == null || app == "") {
                return extension.ToLower() == "txt" ? null : GetApplication("txt");
            }

            return app.Split(new char[] { ',' })[0];
        }

        [DllImport("Shell32.dll")] public static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, int cbFileInfo, uint uFlags);
        [DllImport("User32.dll")] private static extern bool DestroyIcon(IntPtr hIcon);

        public static Image GetFileIcon(string extension) {
            if (extension.StartsWith(".")) {
                extension = extension.Substring(1);
            }
            // A made-up file name carries the extension; with SHGFI_USEFILEATTRIBUTES the shell
            // goes by that extension and FILE_ATTRIBUTE_NORMAL, so no such file has to exist.
            extension = "tempfile." + extension;

            SHFILEINFO shInfo = new SHFILEINFO();
            IntPtr r = SHGetFileInfo(extension, FILE_ATTRIBUTE_NORMAL, ref shInfo, Marshal.SizeOf(shInfo), SHGFI_USEFILEATTRIBUTES | SHGFI_ICON | SHGFI_SMALLICON);

            // A zero return means no icon was found; null is returned instead of an image. The
            // shell's icon handle is destroyed once the image is copied from it.
            if (r != IntPtr.Zero) {
                Icon icon = Icon.FromHandle(shInfo.hIcon);
                Image image = icon.ToBitmap();
                DestroyIcon(shInfo.hIcon);
                return image;
            }

            return null;
        }

        /// <summary>
        /// Any exception, including a null path when GetApplication finds no association, falls
        /// back to the icon of notepad.exe under SystemRoot.
        /// </summary>
        public static Icon GetIcon(string extension) {
            try {
                return Icon.ExtractAssociatedIcon(GetApplication(extension));
            }
            catch { }
            return Icon.ExtractAssociatedIcon(Environment.GetEnvironmentVariable("SystemRoot") + "\\notepad.exe");
        }

        #endregion

        #region Stream Extension

        public static int CopyTo(this Stream copyFrom, Stream copyTo) {
            return CopyTo(copyFrom, copyTo, int.MaxValue);
        }

        /// <summary>
        /// Reads at most min(1024, remaining) bytes per pass, so no more than the limit is consumed
        /// from copyFrom; once the limit reaches 0, Read is asked for 0 bytes, returns 0 and ends
        /// the loop. Example: a limit of 2500 on a long stream reads 1024, 1024 and 452, then
        /// returns 2500.
        /// </summary>
        public static int CopyTo(this Stream copyFrom, Stream copyTo, int maximumBytesToCopy) {
            if (copyFrom == null)
                throw new ArgumentNullException("copyFrom");
            if (copyTo == null)
                throw new ArgumentNullException("copyTo");
            byte[] buffer = new byte[1024];
            int read;  //Read is the actual amount that was read from the buffer.
            int totalBytesCopied = 0;
            while ((read = copyFrom.Read(buffer, 0, Math.Min(1024, maximumBytesToCopy))) > 0) {
                int toBeWritten = Math.Min(maximumBytesToCopy, read);
                copyTo.Write(buffer, 0, toBeWritten);
                totalBytesCopied += toBeWritten;
                maximumBytesToCopy -= toBeWritten;
            }
            return totalBytesCopied;
        }

        #endregion
    }
}
