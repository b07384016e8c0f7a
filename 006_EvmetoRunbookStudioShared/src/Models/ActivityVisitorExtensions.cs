using System;
using System.Collections.Generic;
using System.Linq;

namespace Evmeto.RunbookStudio.Shared.Models
{
    /// <summary>
    /// Extension methods on <see cref="IActivityVisitor"/>
    /// </summary>
    public static class ActivityVisitorExtensions
    {
        /// <summary>
        /// Accepts the visitor for all of the specified activities
        /// </summary>
        public static void Accept(this IEnumerable<Activity> activities, IActivityVisitor visitor)
        {
            if (activities == null)
            {
                throw new ArgumentNullException(nameof(activities));
            }

            foreach (Activity activity in activities)
            {
                activity.Accept(visitor);
            }
        }

        /// <summary>
        /// Accepts the visitor for all of the specified activities
        /// </summary>
        public static IEnumerable<T> Accept<T>(this IEnumerable<Activity> activities, IActivityVisitor<T> visitor)
            => activities.Select(x => x.Accept(visitor)).ToList();
    }
}
