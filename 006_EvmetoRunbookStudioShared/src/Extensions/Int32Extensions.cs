using System;

namespace Evmeto.RunbookStudio.Shared.Extensions
{
    public static class Int32Extensions
    {
        /// <summary>
        /// Runs the action the given number of times; zero or less runs it never.
        /// </summary>
        public static void Times(this int count, Action action)
        {
            for (var i = 0; i < count; i++)
            {
                action();
            }
        }
    }
}
