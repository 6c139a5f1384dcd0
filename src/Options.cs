/*
 * Holds three plain strings: the start and end of an IP range, and a current host.
 */
namespace nG90
{
    public struct Options
    {
        public string IP_Begin;
        public string IP_End;
        public string CurrentHost;
    }
}
