// Stand-in for CYRIVO.Runtime.WingsRecordFormat (the maker's CYRIVO.Runtime library cannot be had).
using System.Text.RegularExpressions;

namespace CYRIVO.Runtime
{
    public static class WingsRecordFormat
    {
        /// <summary>
        /// The response indicator template of a record format: one position per indicator (indicator n at index n,
        /// 100 positions), '0' at each indicator the format lists as a response indicator, blank elsewhere.
        /// </summary>
        public static string MakeResponseIndTemplate(string responseIndicators)
        {
            char[] template = new string(' ', 100).ToCharArray();
            if (responseIndicators != null)
            {
                foreach (Match m in Regex.Matches(responseIndicators, @"\d+"))
                {
                    int indicator = int.Parse(m.Value);
                    if (indicator > 0 && indicator < template.Length) template[indicator] = '0';
                }
            }
            return new string(template);
        }
    }
}
