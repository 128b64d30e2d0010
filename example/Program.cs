/*
 * Runs the utility extensions end to end in one console run. A typed DataTable is exported to CSV
 * text, parsed back into a new table whose column types come from the CSV header, and queried by
 * key. A settings object is written to and read from a file under the user's application data
 * folder, and an exception chain is printed as one message.
 */
using System;
using System.Data;
using pribenix.Utilities.Classes;

namespace pribenix.Utilities.Example {
    /// <summary>
    /// Plain object with two public read-write properties, written to the settings file and read
    /// back in Main.
    /// </summary>
    public class Settings {
        public string LastUser { get; set; }
        public int WindowWidth { get; set; }
    }

    public static class Program {

        public static void Main() {
            // A table written to CSV and read back.
            DataTable prices = new DataTable("Prices");
            prices.Columns.Add("Id", typeof(int));
            prices.Columns.Add("Article", typeof(string));
            prices.Columns.Add("InStock", typeof(bool));
            prices.Rows.Add(1, "Hammer", true);
            prices.Rows.Add(2, "Saw", false);

            string csv = prices.ToCsv();
            Console.WriteLine("CSV:");
            Console.Write(csv);
            // The read-back table gets its columns and types from the header line of the CSV text,
            // not from prices.
            DataTable read = BaseUtils.GetDataTableFromCsv(csv);
            Console.WriteLine("Read back: {0} rows, columns {1}", read.Rows.Count, string.Join(", ", read.GetColumnNames(true)));

            // A value looked up.
            Console.WriteLine("Article with Id 2: {0}", read.GetValue<string>("Id", "2", "Article"));

            // A settings object saved to the application data folder and read back.
            string file = BaseUtils.CreateAppDataDirectorySettingsFile("ExampleCompany", "ExampleProduct", "settings.xml", false);
            MiscUtils.SerializeFile(file, new Settings { LastUser = Environment.UserName, WindowWidth = 800 });
            Settings settings = MiscUtils.DeserializeFile<Settings>(file);
            Console.WriteLine("Settings in {0}: user {1}, width {2}", file, settings.LastUser, settings.WindowWidth);

            // Error text with its inner message.
            Exception error = new Exception("Could not save.", new Exception("Disk full."));
            Console.WriteLine("Error: {0}", error.GetFullMessage());
        }
    }
}
