// Stand-in for brun.exe, the Wellevia Run program that the installer downloads and starts:
// it only has to exist and start, so it does nothing.
namespace brun
{
    internal static class Program
    {
        private static void Main()
        {
        }
    }
}
