using System.Configuration;

namespace PELDEBEX.Client.Config
{
    /// <summary>
    /// The dialing rule of the line: the prefix that gets an outside line
    /// </summary>
    public class DialingRules
    {
        /// <summary>
        /// The rule from the appSetting "DialingRules.OutsideLinePrefix"
        /// </summary>
        public static DialingRules Rules { get; set; } = new DialingRules { OutsideLinePrefix = ConfigurationManager.AppSettings["DialingRules.OutsideLinePrefix"] };

        public string OutsideLinePrefix { get; set; }

        /// <summary>
        /// The number to dial for number
        /// </summary>
        public string Apply(string number)
        {
            return OutsideLinePrefix + number;
        }
    }
}
