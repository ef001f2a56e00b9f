// Stand-in for the launcher app: the host program that answers the client's device
// authentication query. The launcher is not part of this code and is not installed here, so the
// stand-in never answers, and the client's check refuses the device.
namespace Launcher
{
    public static class LauncherApp
    {
        /// <summary>
        /// Asks the launcher to answer the client's authentication query. Returns false when no
        /// launcher answers, which is always the case here.
        /// </summary>
        public static bool TryAnswerAuthenticationQuery(long query, out long response)
        {
            response = 0;
            return false;
        }
    }
}
