namespace PriviDor.CustomControl
{
    /// <summary>
    /// Slideshow speed panel over the page; the picker is bound to the context's SlideShowSpeed.
    /// </summary>
    public partial class SlideShowControl : OverlayControl
    {
        public SlideShowControl()
        {
            InitializeComponent();
            SpeedPicker.ItemsSource = new[] { Constant.SPEEDFAST, Constant.SPEEDMEDIUM, Constant.SPEEDSLOW };
        }
    }
}
