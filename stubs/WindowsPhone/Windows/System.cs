// Stand-in for WinRT Windows.System and Windows.ApplicationModel (phone platform): launching a
// URI (a system screen or another app) is printed, as nothing else is installed here.
using System;
using System.Threading.Tasks;

namespace Windows.System
{
    public static class Launcher
    {
        /// <summary>Prints "[launcher] URI" and reports the launch as done.</summary>
        public static Task<bool> LaunchUriAsync(Uri uri)
        {
            Console.WriteLine("[launcher] " + uri.OriginalString);
            return Task.FromResult(true);
        }
    }
}

namespace Windows.ApplicationModel
{
    /// <summary>The app package (namespace imported by the app, nothing of it used).</summary>
    public sealed class Package
    {
    }
}
