/*
 * Quarter runs 1 to 4 and Weekday runs Monday 1 to Sunday 7, unlike System.DayOfWeek's Sunday 0.
 */
namespace pribenix.Utilities.Classes {

    public enum Quarter : int {
        First = 1,
        Second = 2,
        Third = 3,
        Fourth = 4,
    }

    public enum Weekday : int {
        Monday = 1,
        Tuesday = 2,
        Wednesday = 3,
        Thursday = 4,
        Friday = 5,
        Saturday = 6,
        Sunday = 7,
    }
}
