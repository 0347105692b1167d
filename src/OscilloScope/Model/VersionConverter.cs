/*
 * Formats numeric versions as "V" plus the hundreds, a dot, and the remainder as two digits. The
 * short overloads widen to int and share one formatter.
 */
namespace CyleMex.OscilloScope.Model
{
    public static class VersionConverter
    {
        public static string GetSoftwareVersionString(int version)
        {
            return GetVersionString(version);
        }

        public static string GetHardwareVersionString(short version)
        {
            return GetVersionString(version);
        }

        public static string GetProtocolVersionString(short version)
        {
            return GetVersionString(version);
        }

        public static string GetCpldVersionString(short version)
        {
            return GetVersionString(version);
        }

        private static string GetVersionString(int version)
        {
            // For example, 105 gives "V1.05" and 1234 gives "V12.34". Integer division and % keep
            // the sign, so -105 gives "V-1.-05".
            return string.Format("V{0}.{1:D2}", version / 100, version % 100);
        }
    }
}
