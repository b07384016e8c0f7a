using System.Windows;

namespace Evmeto.RunbookStudio.Extensions
{
    /// <summary>
    /// Extensions for <see cref="MessageBoxResult"/>
    /// </summary>
    public static class MessageResultExtensions
    {
        /// <summary>
        /// Returns true if the result is No
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        public static bool IsNo(this MessageBoxResult result)
        {
            // Exact enum comparison; Cancel, None and OK all give false.
            return result == MessageBoxResult.No;
        }

        /// <summary>
        /// Returns true if the result is OK
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        public static bool IsOk(this MessageBoxResult result)
        {
            // Only OK counts; a Yes from a Yes/No dialog gives false.
            return result == MessageBoxResult.OK;
        }

        /// <summary>
        /// Returns true if the result is Yes
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        public static bool IsYes(this MessageBoxResult result)
        {
            // Only Yes counts; OK gives false, so pick the test that matches the dialog's buttons.
            return result == MessageBoxResult.Yes;
        }
    }
}
