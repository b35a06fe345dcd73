// Stand-in for CYRIVO.Common's edit codes (the maker's CYRIVO.Common library cannot be had).
using System;

namespace CYRIVO.Common
{
    public enum EditCodes { }

    public static class EditCode
    {
        public static EditCodes GetEditCodeEnumFromChar(char code) { throw new NotImplementedException(); }
        public static string Apply(decimal numeric, int decimals, int length, EditCodes editCode, string currencySymbol) { throw new NotImplementedException(); }
        public static string Apply(decimal numeric, int decimals, int length, EditCodes editCode, int isAsteriskFill) { throw new NotImplementedException(); }
    }

    public static class EditWord
    {
        public static string Apply(decimal numeric, string editWord) { throw new NotImplementedException(); }
    }
}
