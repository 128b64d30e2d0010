using System;

namespace pribenix.Utilities.Classes {
    public static class DateUtils {

        #region Constants

        /// <summary>
        /// The empty date written into non-null date columns; the first day a SQL Server datetime
        /// column holds.
        /// </summary>
        public static readonly DateTime MIN_DATE = new DateTime(1753, 1, 1);

        #endregion

        #region Conversion

        public static DateTime ToDateTime(object value) {
            return Convert.ToDateTime(value);
        }

        #endregion
    }
}
