// Stand-in for the app's analytics session (a usage-analytics service that is not rebuilt here):
// the session hooks do nothing.
namespace PriviDor.Utils
{
    /// <summary>
    /// Analytics session hooks called at the app's lifecycle events.
    /// </summary>
    public static class NAC
    {
        public static void Start()
        {
        }

        public static void Activate()
        {
        }

        public static void Deactivate()
        {
        }

        public static void Stop()
        {
        }
    }
}
