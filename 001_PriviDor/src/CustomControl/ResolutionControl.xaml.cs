namespace PriviDor.CustomControl
{
    /// <summary>
    /// Image quality panel over the page; the picker is bound to the context's TVResolution.
    /// </summary>
    public partial class ResolutionControl : OverlayControl
    {
        public ResolutionControl()
        {
            InitializeComponent();
            ResolutionPicker.ItemsSource = new[] { Constant.FULLHD, Constant.ULTRAHD };
        }
    }
}
