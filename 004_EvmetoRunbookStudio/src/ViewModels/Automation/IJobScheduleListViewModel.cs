using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
    /// <summary>
	/// Provides an interface for interacting with job schedules.
	/// </summary>
    public interface IJobScheduleListViewModel
    {
        /// <summary>
        /// Gets the collection of job schedules.
        /// </summary>
        ReadOnlyObservableCollection<AutomationJobScheduleViewModel> JobSchedules { get; }

        /// <summary>
        /// Gets the New Schedule command.
        /// </summary>
        ICommand NewSchedule { get; }

        /// <summary>
        /// Gets or sets the selected item.
        /// </summary>
        AutomationJobScheduleViewModel SelectedItem { get; set; }
    }
}
