/*
 * Plain holder of test run values: amount, currency, two timeouts, interval, terminal id, key type
 * and a flag for additional fields. It has no logic or defaults.
 */
namespace DC.Shared.Models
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
        public bool AdditionalFields { get; set; }
    }
}
