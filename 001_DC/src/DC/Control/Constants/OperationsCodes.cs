/*
 * Operation codes kept as strings, so compare them as text and not by numeric value; the
 * declaration order has no meaning, since the report codes come after larger values.
 */
namespace DC.Control.Constants
{
    public static class OperationsCodes
    {
        #region Plugin codes
        public const string Sale = "1";

        public const string Void = "4";

        public const string Test = "26";

        public const string Return = "29";

        public const string Show = "41";

        public const string Settlement = "59";

        public const string Customized = "63";

        public const string LoadKeys = "76";

        public const string ShortReport = "20";

        public const string FullReport = "21";

        public const string LastRecive = "22";
        #endregion
    }
}
