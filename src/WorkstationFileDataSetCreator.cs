using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace CYRIVO.VisualRPG.Runtime {
  /// <summary>
  /// Parsing of the DDS keyword values that a workstation file's data set carries:
  /// function keys with their response indicator and text, message keywords and response indicators.
  /// </summary>
  internal static class WorkstationFileDataSetCreator {
    private static readonly Regex aidKeyPattern = new Regex(@"^\s*(?<key>[A-Za-z]+\d*)\s*(\(\s*(?<ind>\d+)?\s*('(?<text>(''|[^'])*)')?\s*\))?\s*$");
    private static readonly Regex aidKeyNames = new Regex(@"^(C[AF](0[1-9]|1\d|2[0-4])|ROLLUP|ROLLDOWN|PAGEUP|PAGEDOWN|HELP|HOME|PRINT|CLEAR)$", RegexOptions.IgnoreCase);

    // A function key keyword, for example CA03(03 'Exit'): key CA03, response indicator 03, text Exit.
    internal static bool parseAidKeyString(string keyPropString, out string keyString, out string propString, out string keyText) {
      keyString = propString = keyText = "";
      Match m = aidKeyPattern.Match(keyPropString ?? "");
      if (!m.Success || !aidKeyNames.IsMatch(m.Groups["key"].Value))
        return false;

      keyString = m.Groups["key"].Value.ToUpper();
      propString = m.Groups["ind"].Value;
      keyText = m.Groups["text"].Value.Replace("''", "'");
      int responseIndicator = 0;
      return propString.Length == 0 || IsValidResponseIndicator(propString, ref responseIndicator);
    }

    // A message keyword with its response indicator, for example ERRMSG('Not found' 50) or ERRMSGID(USR0001 USRMSGF 50).
    internal static void addMsgResponseInd(HashSet<int> responseInds, string message, string messageId) {
      addLastTokenIndicator(responseInds, Regex.Replace(message ?? "", "'(''|[^'])*'", " "), 0);
      addLastTokenIndicator(responseInds, messageId ?? "", 1);
    }

    private static void addLastTokenIndicator(HashSet<int> responseInds, string value, int firstToken) {
      string[] tokens = value.Split(new[] { ' ', '(', ')' }, StringSplitOptions.RemoveEmptyEntries);
      int responseIndicator = 0;
      if (tokens.Length > firstToken && IsValidResponseIndicator(tokens[tokens.Length - 1], ref responseIndicator))
        responseInds.Add(responseIndicator);
    }

    // An indicator number 01-99.
    internal static bool IsValidResponseIndicator(string candidate, ref int responseIndicator) {
      string s = (candidate ?? "").Trim();
      if (s.Length == 0 || s.Length > 2 || !int.TryParse(s, out int n) || n < 1 || n > 99 || !Regex.IsMatch(s, @"^\d+$"))
        return false;
      responseIndicator = n;
      return true;
    }
  }
}
