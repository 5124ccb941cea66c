/*
 * Scales layout values from a reference size to a fixed 1920 by 1080 size; the screen size methods
 * return constants, not the display's real size.
 */
using Avalonia;
using Avalonia.Controls;

namespace CALRORIX
{
    public static class ScreenHelper
    {
        private const double ReferenceScreenWidth = 1920; // Your reference screen width
        private const double ReferenceScreenHeight = 1080; // Your reference screen height

        public static double GetScreenWidth()
        {
            // Return the reference screen width directly
            return ReferenceScreenWidth;
        }

        public static double GetScreenHeight()
        {
            // Return the reference screen height directly
            return ReferenceScreenHeight;
        }

        public static double GetResponsiveWidth(double referenceWidth, double referenceValue)
        {
            double screenWidth = GetScreenWidth();
            // A reference width of 1280 gives a factor of 1.5, so a value of 100 becomes 150. A
            // reference width of 0 gives an infinite factor rather than an exception.
            double scalingFactor = screenWidth / referenceWidth;
            return referenceValue * scalingFactor;
        }

        public static double GetResponsiveHeight(double referenceHeight, double referenceValue)
        {
            double screenHeight = GetScreenHeight(); 
            double scalingFactor = screenHeight / referenceHeight;
            return referenceValue * scalingFactor;

        }
    }


}
