// The start: does the host's part and no more (filled in by the host example's work).
namespace RevitHost
{
    internal static class Program
    {
        private static int Main(string[] args) => 0;
    }
}
