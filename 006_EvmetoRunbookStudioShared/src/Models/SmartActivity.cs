/*
 * Activity that carries a smart activity type, a design holding parameter, filter and output
 * definitions, a list of filter values, and a string map of smart values for a connector. Its copy
 * constructor deep-copies each of these on top of the parameter copy done by the base class, and
 * Copy builds on that constructor. Parameter and filter lookups read from the design's lists by
 * Id, not from the inherited Parameters dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Evmeto.RunbookStudio.Shared.Models
{
    public sealed class SmartActivity : ParameterizedActivity
    {
        /// <summary>
        /// Each collection field is recreated by its getter when null, so a property set to null
        /// later reads back as a new empty instance.
        /// </summary>
        private SmartDesign _smartDesign;
        private List<FilterValue> _filters = new List<FilterValue>();
        private Dictionary<string, string> _smartValues = new Dictionary<string, string>();

        [JsonConstructor]
        public SmartActivity(SmartActivityType activityType, string id = null)
            : base(id)
        {
            // Checked before Name is read, so a null type fails with ArgumentNullException instead
            // of a null dereference.
            ActivityType = activityType ?? throw new ArgumentNullException(nameof(activityType));
            Name = activityType.CommandName;
            ActivityType = activityType;
        }

        public SmartActivity(SmartActivity other)
            : base(other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            ActivityType = new SmartActivityType(other.ActivityType);
            ConnectionId = other.ConnectionId;
            Design = new SmartDesign(other.Design);
            Filters.AddRange(other.Filters.Select(x => new FilterValue(x)));
            // Entries go into this instance's own new dictionary, which uses the default ordinal
            // comparer whatever comparer the source used; the string values are immutable, so
            // sharing them is enough.
            foreach (var x in other.SmartValues)
            {
                SmartValues.Add(x.Key, x.Value);
            }
        }

        /// <summary>
        /// Required activity information
        /// </summary>
        public SmartActivityType ActivityType { get; }

        /// <summary>
        /// Identifier for the connection to use, if any.
        /// </summary>
        public string ConnectionId { get; set; }

        /// <summary>
        /// Contains all information needed to design smart activity
        /// </summary>
        public SmartDesign Design
        {
            get
            {
                return _smartDesign ?? (_smartDesign = new SmartDesign());
            }
            set
            {
                _smartDesign = value;
            }
        }

        /// <summary>
        /// Filters defined for the object; these are filters defined in the consuming function
        /// </summary>
        public List<FilterValue> Filters
        {
            get
            {
                return _filters ?? (_filters = new List<FilterValue>());
            }
            set
            {
                _filters = value;
            }
        }

        /// <summary>
        /// The smart values passed to the connector
        /// </summary>
        public Dictionary<string, string> SmartValues
        {
            get
            {
                return _smartValues ?? (_smartValues = new Dictionary<string, string>());
            }

            set
            {
                _smartValues = value;
            }
        }

        public override void Accept(IActivityVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override T Accept<T>(IActivityVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        /// <summary>
        /// Returns a deep copy built by the copy constructor, so edits to the copy's design,
        /// filters or smart values do not reach this activity.
        /// </summary>
        public override RunbookElement Copy()
        {
            return new SmartActivity(this);
        }

        public override bool TryGetParameter(string id, out Parameter parameter)
        {
            // Design never yields null because its getter creates one, so a miss simply returns
            // false; the Id test is ordinal string equality, and the first match wins when Ids
            // repeat.
            parameter = Design?.Parameters.FirstOrDefault(x => x.Id == id);
            return parameter != null;
        }

        public bool TryGetSmartFilter(string id, out SmartFilter result)
        {
            result = Design?.Filters.FirstOrDefault(x => x.Id.Equals(id, StringComparison.Ordinal));
            return result != null;
        }
    }
}
