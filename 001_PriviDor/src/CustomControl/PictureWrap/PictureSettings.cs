/*
 * Sizes for the picture grid: a GROUPHEIGHT block equals two 102 cells plus one 8 gap.
 */
namespace PriviDor.CustomControl.PictureWrap
{
    static class PictureSettings
    {
        public const double SINGLEHEIGHT = 102;
        public static double MARGIN = 8.0;
        public static double LEFTMARGIN = 24;
        public static double GROUPHEIGHT = 212;
    }
}
