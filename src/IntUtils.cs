/*
 * Converts arbitrary object values to int or double by passing them to System.Convert.
 */
using System;

namespace pribenix.Utilities.Classes {
    public static class IntUtils {

        #region Conversion

        public static int ToInt(object value) {
            return Convert.ToInt32(value);
        }

        public static double ToDouble(object value) {
            return Convert.ToDouble(value);
        }

        #endregion
    }
}
