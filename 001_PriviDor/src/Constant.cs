/*
 * String constants naming two display resolutions and three speed levels for use elsewhere.
 */
using Windows.Storage;   

namespace PriviDor
{
    public class Constant
    {
        public const string FULLHD = "Full HD";
        public const string ULTRAHD = "Ultra HD";
        public const string SPEEDFAST = "Fast";
        public const string SPEEDMEDIUM = "Medium";
        public const string SPEEDSLOW = "Slow";
    }
}
