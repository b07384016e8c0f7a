/*
 * Holds a condition, as used by ActivityLink.Condition, either as expression text or as a
 * graphical condition tree, together with an IsEnabled switch.
 */
using Evmeto.RunbookStudio.Shared.Extensions;
using Newtonsoft.Json;

namespace Evmeto.RunbookStudio.Shared.Models
{
    public sealed class ConditionalExpression
    {
        public ConditionalExpression(string expression, bool isEnabled)
        {
            Expression = expression ?? string.Empty;
            IsEnabled = isEnabled;
        }

        public ConditionalExpression(IGraphicalCondition condition, bool isEnabled)
        {
            // Expression is not assigned here, so it stays null rather than empty.
            GraphicalCondition = condition;
            IsEnabled = isEnabled;
        }

        public ConditionalExpression(ConditionalExpression other)
        {
            Expression = other.Expression;
            IsEnabled = other.IsEnabled;
            // The graphical tree is deep-copied so that the copy can be edited on its own; a null
            // tree stays null.
            GraphicalCondition = other.GraphicalCondition?.DeepCopy();
        }

        [JsonConstructor]
        public ConditionalExpression() 
        { 
            Expression = string.Empty;
            IsEnabled = false;
        }

        public string Expression { get; set; }

        public IGraphicalCondition GraphicalCondition { get; set; }

        public bool IsEnabled { get; set; }
    }
}
