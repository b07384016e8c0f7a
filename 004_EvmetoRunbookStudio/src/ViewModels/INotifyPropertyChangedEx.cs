using System.ComponentModel;

namespace Evmeto.RunbookStudio.ViewModels
{
    /// <summary>
    /// Enhances <see cref="INotifyPropertyChanged" /> by adding an additional notification and control methods.
    /// </summary>
    public interface INotifyPropertyChangedEx : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets or sets a value indicating whether or not this instance is notifying subscribers of changes.
        /// <remarks>
        /// THIS IS FOR SPECIAL CASES ONLY! It is meant as a last resort for performance limited situations
        /// in which you want to manually trigger a <see cref="Refresh" /> yourself. It prevents a deep object
        /// graph from generating tons of redundant notification as it is being constructed (usually in a constructor).
        /// </remarks>
        /// </summary>
        bool IsNotifying { get; set; }

        /// <summary>
        /// Raises a change notification for the specified property.
        /// </summary>
        /// <param name="propertyName">The name of the changed property.</param>
        void NotifyOfPropertyChange(string propertyName);

        /// <summary>
        /// Raises a change notification indicating that all bindings should be refreshed.
        /// </summary>
        void Refresh();
    }
}
