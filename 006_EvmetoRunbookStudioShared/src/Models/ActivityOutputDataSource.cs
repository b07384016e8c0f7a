using System;
using Evmeto.RunbookStudio.Shared.Extensions;
using Newtonsoft.Json;

namespace Evmeto.RunbookStudio.Shared.Models
{
    /// <summary>
    /// Represents an activity with a source
    /// </summary>
    public sealed class ActivityOutputDataSource : IDataSource
    {
        /// <summary>
        ///     Default constructor
        /// </summary>
        /// <param name="activityName">The activity name.</param>
        public ActivityOutputDataSource(string activityName)
        {
            // Stored as given; unlike the parameterless constructor, null is not turned into an
            // empty string.
            ActivityName = activityName;
        }

        /// <summary>
        ///     Default constructor
        /// </summary>
        [JsonConstructor]
        public ActivityOutputDataSource()
        {
            ActivityName = string.Empty;
        }

        /// <summary>
        ///     Copy constructor
        /// </summary>
        /// <param name="other">Source object.</param>
        public ActivityOutputDataSource(ActivityOutputDataSource other)
        {
            // Throws NullReferenceException when other is null.
            ActivityName = other.ActivityName;
            Path = other.Path;
            TypeName = other.TypeName;
        }

        /// <summary>
        /// Gets or sets the name of the activity.
        /// </summary>
        public string ActivityName { get; set; }

        /// <summary>
        /// Gets or sets the path. E.g. activity1.{0}.Result.variable
        /// </summary>
        public string Path { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the type name.
        /// </summary>
        /// <value>The type name.</value>
        public string TypeName { get; set; } = string.Empty;

        /// <summary>
        /// Executes the specified <paramref name="visitor"/> passthrough the underlying type.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="visitor"/> is <c>null</c>.</exception>
        public void Accept(IDataSourceVisitor visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            visitor.Visit(this);
        }

        /// <summary>
        /// Executes the specified <paramref name="visitor"/> passthrough the underlying type.
        /// </summary>
        /// <typeparam name="T">The data type the visitor returns.</typeparam>
        /// <param name="visitor">The visitor.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="visitor"/> is <c>null</c>.</exception>
        public T Accept<T>(IDataSourceVisitor<T> visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            return visitor.Visit(this);
        }

        /// <summary>
        ///     Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        ///     A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Names that contain whitespace are quoted. For example, activity "Get Data" with path
            // "Result" gives "'Get Data'.Result (Activity output)".
            if (string.IsNullOrEmpty(ActivityName))
            {
                return "Undefined (Activity)";
            }

            string activityName = ActivityName.ContainsWhiteSpace()
                                      ? "'" + ActivityName + "'"
                                      : ActivityName;

            // With no path, only the activity name is shown.
            if (Path.IsNullOrEmpty())
            {
                return activityName + " (Activity output)";
            }

            string path = Path.ContainsWhiteSpace()
                              ? "'" + Path + "'"
                              : Path;

            return activityName + "." + path + " (Activity output)";
        }
    }
}
