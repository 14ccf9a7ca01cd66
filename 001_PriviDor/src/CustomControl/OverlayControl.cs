using System.Windows;
using System.Windows.Controls;

namespace PriviDor.CustomControl
{
    /// <summary>
    /// A panel shown over the page from the app bar until it is closed.
    /// </summary>
    public class OverlayControl : UserControl
    {
        public bool IsOpen
        {
            get { return Visibility == Visibility.Visible; }
        }

        public void Open()
        {
            Visibility = Visibility.Visible;
        }

        public void Close()
        {
            Visibility = Visibility.Collapsed;
        }
    }
}
