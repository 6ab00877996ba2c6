// Stand-in for the vendor's control library (STHControlsR3XDISPATCHER), which is not in the repository: number helpers.
namespace STHControls.util
{
    public static class MathUtil
    {
        /// <summary>Maps value linearly from the range inMin..inMax onto outMin..outMax.</summary>
        public static double map(double value, double inMin, double inMax, double outMin, double outMax)
        {
            return outMin + (value - inMin) * (outMax - outMin) / (inMax - inMin);
        }
    }
}
