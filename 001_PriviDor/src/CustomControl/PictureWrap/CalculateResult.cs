/*
 * Carries the X and Y offsets that a placement search returns, plus a Line number.
 */
namespace PriviDor.CustomControl.PictureWrap
{
    public class CalculateResult
    {
        public int Line { get; set; }
        public double X { get; set; }
        public double Y { get; set; }

    }
}
