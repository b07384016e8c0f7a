using System;
using System.Collections.Generic;
using Evmeto.RunbookStudio.Shared.Extensions;

namespace Evmeto.RunbookStudio.Shared.Models
{
    /// <summary>
    /// Generalizes the properties for activities that take parameters
    /// </summary>
    public abstract class ParameterizedActivity : LoopableActivity
    {
        /// <summary>
        /// Created on first read of Parameters, so the dictionary is never null to callers.
        /// </summary>
        private Dictionary<string, IDataSource> _parameters;

        /// <summary>
        /// Gets the requested parameter, if it exists
        /// </summary>
        /// <param name="id">Parameter ID</param>
        /// <param name="parameter">Parameter</param>
        /// <returns>True if the parameter is found</returns>
        public abstract bool TryGetParameter(string id, out Parameter parameter);

        protected ParameterizedActivity(string id = null) : base(id)
        {
        }

        protected ParameterizedActivity(ParameterizedActivity other)
            : base(other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            // A new dictionary is built so the copy does not share entries with the source
            // activity.
            Parameters = new Dictionary<string, IDataSource>();
            foreach (var parameter in other.Parameters)
            {
                // Each data source is copied too, so editing a copied activity's inputs leaves the
                // original untouched.
                Parameters[parameter.Key] = parameter.Value.Copy();
            }

            ExceptionsToErrors = other.ExceptionsToErrors;
            // CustomParameters is a string and is shared as is.
            CustomParameters = other.CustomParameters;
        }

        /// <summary>
        /// Used to invoke other runbooks with a string containing parameter names and values, instead of using <see cref="Parameters"/> directly
        /// </summary>
        public string CustomParameters { get; set; }


        /// <summary>
        /// True if exceptions should be turned into error records. This will allow execution to continue, in conjunction with <see cref="ActivityLink"/> objects with <see cref="RunbookErrorType.Error"/> conditions defined.
        /// </summary>
        public bool ExceptionsToErrors { get; set; }

        /// <summary>
        /// Parameters and filters defined for this activity.
        /// </summary>
        public Dictionary<string, IDataSource> Parameters
        {
            get
            {
                return _parameters ?? (_parameters = new Dictionary<string, IDataSource>());
            }
            set
            {
                // Assigns the caller's dictionary directly; later edits through either reference
                // affect both. A null resets to empty on next read.
                _parameters = value;
            }
        }
    }
}
