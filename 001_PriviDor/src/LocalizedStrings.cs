/*
 * Exposes a single shared AppResources instance through a static property.
 */
using PriviDor.Resources;

namespace PriviDor
{
    /// <summary>
    /// Provides access to string resources.
    /// </summary>
    public class LocalizedStrings
    {
        /// <summary>
        /// Created once for the type and shared by every caller of LocalizedResources.
        /// </summary>
        private static AppResources _localizedResources = new AppResources();

        public LocalizedStrings()
        {
        }

        public static AppResources LocalizedResources { get { return _localizedResources; } }
    }
}
