using System.Windows.Controls;
using PriviDor.DataModel;

namespace PriviDor.CustomControl
{
    /// <summary>
    /// The shared item's name and the list it was shared from; tapping it opens that list.
    /// </summary>
    public partial class NowPlaying : UserControl
    {
        public NowPlaying()
        {
            InitializeComponent();
        }

        public string ContainerName
        {
            get
            {
                var context = DataContext as IContext;
                return context == null ? null : context.Container;
            }
        }
    }
}
