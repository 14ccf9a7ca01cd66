using System;
using System.Windows;
using PriviDor.DataModel;

namespace PriviDor.CustomControl
{
    /// <summary>
    /// Volume panel over the page: the slider shows the context's Volume, and a change the user
    /// makes is written to it before VolumeChanged is raised.
    /// </summary>
    public partial class VolumeControl : OverlayControl
    {
        public delegate void VolumeEvent(object sender, EventArgs e);

        public event VolumeEvent VolumeChanged;

        public VolumeControl()
        {
            InitializeComponent();
        }

        private void VolumeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Values pushed from the context by the binding are not sent back to the renderer.
            var context = DataContext as PlayToContext;
            if (IsOpen && context != null && context.Volume != (int)e.NewValue)
            {
                context.Volume = (int)e.NewValue;
                if (VolumeChanged != null)
                {
                    VolumeChanged(this, EventArgs.Empty);
                }
            }
        }
    }
}
