// Stand-in for the obfuscator's hidden string table (bo.cf) that LoginWindow and Models.cs call.
// Nothing is decoded and no plain text is put in its place: every called method returns an empty string.
namespace bo
{
    public static class cf
    {
        public static string Ba() => string.Empty;
        public static string aC() => string.Empty;
        public static string az() => string.Empty;
        public static string bK() => string.Empty;
        public static string bL() => string.Empty;
        public static string bM() => string.Empty;
        public static string bN() => string.Empty;
        public static string bO() => string.Empty;
        public static string bk() => string.Empty;
        public static string bl() => string.Empty;
        public static string bm() => string.Empty;
        public static string bn() => string.Empty;
    }
}
