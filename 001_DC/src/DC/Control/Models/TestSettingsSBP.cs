/*
 * Settings for the SBP test, like TestSettings but with one timeout and a code lifetime in place
 * of a key type.
 */
namespace DC.Control.Models
{
    public class TestSettingsSBP
    {
        public int Amount { get; set; }

        public int Currency { get; set; }

        public int TimeOut { get; set; }

        public int Interval { get; set; }

        public string TerminalId { get; set; }

        public int Codelifetime { get; set; }
    }
}
