/*
 * Holds a filter definition: its identity and display text, the allowed Relations (equal and not
 * equal by default), and a list of SmartOption values. The copy constructor gives a copy whose
 * option list and options are new objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Evmeto.RunbookStudio.Shared.Models
{
    public sealed class SmartFilter
    {
        private List<SmartOption> _values;
        public string Id { get; set; } = string.Empty;

        public string TypeName { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        public Relations Relations { get; set; } = Relations.EqualTo | Relations.NotEqualTo;

        public string DisplayName { get; set; } = string.Empty;

        [JsonConstructor]
        public SmartFilter(string id, string displayName = null) : this()
        {
            Id = id;
            DisplayName = displayName ?? id;
        }

        public SmartFilter(SmartFilter other)
        {
            if (other == null)
                throw new ArgumentNullException(nameof(other));

            Id = other.Id;
            DisplayName = other.DisplayName;
            Description = other.Description;
            Relations = other.Relations;
            TypeName = other.TypeName;
            IsIgnoreCaseSupported = other.IsIgnoreCaseSupported;
            Values = other.Values.Select(x => new SmartOption(x)).ToList();
        }

        public SmartFilter()
        {
        }

        public bool IsIgnoreCaseSupported { get; set; }

        public IList<SmartOption> Values
        {
            // The list is created on first read, so the getter never returns null. The setter
            // stores a new list built from the given sequence, so later changes to that sequence
            // are not seen.
            get { return _values ?? (_values = new List<SmartOption>()); }
            set { _values = value.ToList(); }
        }

        public override string ToString()
        {
            return Description;
        }
    }
}
