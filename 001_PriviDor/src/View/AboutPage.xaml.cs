using Microsoft.Phone.Controls;

namespace PriviDor.View
{
    /// <summary>
    /// The about texts, and the versions of the renderer-control library's parts.
    /// </summary>
    public partial class AboutPage : PhoneApplicationPage
    {
        public AboutPage()
        {
            InitializeComponent();
            Versions.ItemsSource = App.PlayToConnect.GetDllVersions();
        }
    }
}
