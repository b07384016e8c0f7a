namespace Evmeto.Azure.GraphRunbook.Model
{
    /// <summary>
    /// A PowerShell expression that a link or a loop checks, and whether it is checked.
    /// </summary>
    public sealed class Condition
    {
        public Condition(string expression)
        {
            Expression = expression;
        }

        public string Expression { get; private set; }

        public ConditionMode Mode { get; set; }
    }

    /// <summary>
    /// Whether a condition is checked. Default, Assert and Pass all name the checked state;
    /// Disabled and Fail the unchecked one.
    /// </summary>
    public enum ConditionMode
    {
        Default = 0,
        Assert = Default,
        Pass = Default,
        Disabled = 1,
        Fail = Disabled,
    }
}
