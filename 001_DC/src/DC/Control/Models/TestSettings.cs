/*
 * Plain settings for a test run: amount, currency, two timeouts, an interval, a terminal id and a
 * key type, with no checks on any value.
 */
namespace DC.Control.Models
{
    public class TestSettings
    {
        public int Amount { get; set; }

        public int Currency { get; set; }

        public int TimeOut1 { get; set; }

        public int TimeOut2 { get; set; }

        public int Interval { get; set; }

        public string TerminalId { get; set; }

        public int KeyType { get; set; }
    }
}
