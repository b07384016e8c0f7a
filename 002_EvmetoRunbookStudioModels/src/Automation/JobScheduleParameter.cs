/*
 * Name and value pair passed to a scheduled job, stored under a Guid key with a foreign key to the
 * job schedule that owns it.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Evmeto.RunbookStudio.Models.Automation
{

    public sealed class JobScheduleParameter
    {
        public JobScheduleParameter(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public Guid Id { get; set; }

        [ForeignKey("AutomationJobSchedule")]
        public Guid JobScheduleId { get; set; }

        /// <summary>
        /// Name and Value can be changed only inside this class, so after construction they keep
        /// the values given.
        /// </summary>
        public string Name { get; private set; }

        public string Value { get; private set; }

        public override string ToString() => Name;
    }
}
