/*
 * Holds the lists that define a smart activity: parameters, filters, outputs and output type
 * names. Each list is created on first read, and the copy constructor fills the new instance's
 * lists from the source.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Evmeto.RunbookStudio.Shared.Models
{
    /// <summary>
    /// Core design for smart activity
    /// </summary>
    public sealed class SmartDesign
    {
        private List<Parameter> _parameters;
        private List<SmartFilter> _filters;
        private List<SmartOutput> _outputs;
        private List<string> _outputTypes;

        /// <summary>
        /// Parameters, filters and outputs are copied element by element through their copy
        /// constructors, so the two designs share none of them, and parameter Tag values are not
        /// carried over; output type strings are shared, which is enough because strings are
        /// immutable.
        /// </summary>
        public SmartDesign(SmartDesign other)
        {
            Filters.AddRange(other.Filters.Select(x => new SmartFilter(x)));
            Parameters.AddRange(other.Parameters.Select(x => new Parameter(x)));
            Outputs.AddRange(other.Outputs.Select(x => new SmartOutput(x)));
            OutputTypes.AddRange(other.OutputTypes);
        }

        [JsonConstructor]
        public SmartDesign()
        {
        }

        public List<Parameter> Parameters
        {
            get
            {
                return _parameters ?? (_parameters = new List<Parameter>());
            }
            set
            {
                // Stores the caller's list reference without copying, so later changes to that
                // list show here; assigning null makes the next read return a fresh empty list.
                _parameters = value;
            }
        }

        public List<SmartFilter> Filters
        {
            get
            {
                return _filters ?? (_filters = new List<SmartFilter>());
            }
            set
            {
                _filters = value;
            }
        }

        public List<SmartOutput> Outputs
        {
            get
            {
                return _outputs ?? (_outputs = new List<SmartOutput>());
            }
            set
            {
                _outputs = value;
            }
        }

        public List<string> OutputTypes
        {
            get
            {
                return _outputTypes ?? (_outputTypes = new List<string>());
            }
            set
            {
                _outputTypes = value;
            }
        }
    }
}
