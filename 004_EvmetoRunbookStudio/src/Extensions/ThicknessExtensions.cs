using System.Windows;

namespace Evmeto.RunbookStudio.Extensions
{
    /// <summary>
    /// Extension methods for <see cref="Thickness"/>
    /// </summary>
    public static class ThicknessExtensions
    {
        /// <summary>
        /// Returns true if this thickness is zero in all dimensions
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool IsEmpty(this Thickness value)
        {
            // Sums the four sides against a 0.1 tolerance instead of testing each for exact zero,
            // e.g. 0.02 on every side gives 0.08 and counts as empty.
            return value.Left + value.Top + value.Right + value.Bottom < 0.1;
        }
    }
}
