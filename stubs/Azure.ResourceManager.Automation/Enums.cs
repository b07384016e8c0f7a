// Stand-in for the extensible string enums of the Azure.ResourceManager.Automation package
// (namespace Azure.ResourceManager.Automation.Models): the values the callers name and compare.
namespace Azure.ResourceManager.Automation.Models;

public readonly struct RunbookState : IEquatable<RunbookState>
{
    private readonly string _value;

    public RunbookState(string value) => _value = value ?? throw new ArgumentNullException(nameof(value));

    public static RunbookState New { get; } = new("New");
    public static RunbookState Edit { get; } = new("Edit");
    public static RunbookState Published { get; } = new("Published");

    public static bool operator ==(RunbookState left, RunbookState right) => left.Equals(right);
    public static bool operator !=(RunbookState left, RunbookState right) => !left.Equals(right);
    public static implicit operator RunbookState(string value) => new(value);
    public override bool Equals(object? obj) => obj is RunbookState other && Equals(other);
    /// <summary>
    /// This compares ignoring case by ordinal rules. The library's generated structs compare with
    /// the invariant culture ignoring case, which can give a different answer for some letters
    /// outside ASCII. The same holds for the matching Equals and GetHashCode lines of the other
    /// structs in this file.
    /// </summary>
    public bool Equals(RunbookState other) => string.Equals(_value, other._value, StringComparison.OrdinalIgnoreCase);
    public override int GetHashCode() => _value is null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(_value);
    public override string ToString() => _value;
}

public readonly struct AutomationRunbookType : IEquatable<AutomationRunbookType>
{
    private readonly string _value;

    public AutomationRunbookType(string value) => _value = value ?? throw new ArgumentNullException(nameof(value));

    public static AutomationRunbookType Graph { get; } = new("Graph");
    public static AutomationRunbookType GraphPowerShell { get; } = new("GraphPowerShell");
    public static AutomationRunbookType GraphPowerShellWorkflow { get; } = new("GraphPowerShellWorkflow");
    public static AutomationRunbookType PowerShell { get; } = new("PowerShell");
    public static AutomationRunbookType PowerShellWorkflow { get; } = new("PowerShellWorkflow");
    public static AutomationRunbookType Python2 { get; } = new("Python2");
    public static AutomationRunbookType Python3 { get; } = new("Python3");

    public static bool operator ==(AutomationRunbookType left, AutomationRunbookType right) => left.Equals(right);
    public static bool operator !=(AutomationRunbookType left, AutomationRunbookType right) => !left.Equals(right);
    public static implicit operator AutomationRunbookType(string value) => new(value);
    public override bool Equals(object? obj) => obj is AutomationRunbookType other && Equals(other);
    public bool Equals(AutomationRunbookType other) => string.Equals(_value, other._value, StringComparison.OrdinalIgnoreCase);
    public override int GetHashCode() => _value is null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(_value);
    public override string ToString() => _value;
}

public readonly struct AutomationJobStatus : IEquatable<AutomationJobStatus>
{
    private readonly string _value;

    public AutomationJobStatus(string value) => _value = value ?? throw new ArgumentNullException(nameof(value));

    public static AutomationJobStatus New { get; } = new("New");
    public static AutomationJobStatus Activating { get; } = new("Activating");
    public static AutomationJobStatus Running { get; } = new("Running");
    public static AutomationJobStatus Completed { get; } = new("Completed");
    public static AutomationJobStatus Failed { get; } = new("Failed");
    public static AutomationJobStatus Stopped { get; } = new("Stopped");
    public static AutomationJobStatus Blocked { get; } = new("Blocked");
    public static AutomationJobStatus Suspended { get; } = new("Suspended");
    public static AutomationJobStatus Disconnected { get; } = new("Disconnected");
    public static AutomationJobStatus Suspending { get; } = new("Suspending");
    public static AutomationJobStatus Stopping { get; } = new("Stopping");
    public static AutomationJobStatus Resuming { get; } = new("Resuming");
    public static AutomationJobStatus Removing { get; } = new("Removing");

    public static bool operator ==(AutomationJobStatus left, AutomationJobStatus right) => left.Equals(right);
    public static bool operator !=(AutomationJobStatus left, AutomationJobStatus right) => !left.Equals(right);
    public static implicit operator AutomationJobStatus(string value) => new(value);
    public override bool Equals(object? obj) => obj is AutomationJobStatus other && Equals(other);
    public bool Equals(AutomationJobStatus other) => string.Equals(_value, other._value, StringComparison.OrdinalIgnoreCase);
    public override int GetHashCode() => _value is null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(_value);
    public override string ToString() => _value;
}

public readonly struct AutomationJobStreamType : IEquatable<AutomationJobStreamType>
{
    private readonly string _value;

    public AutomationJobStreamType(string value) => _value = value ?? throw new ArgumentNullException(nameof(value));

    public static AutomationJobStreamType Progress { get; } = new("Progress");
    public static AutomationJobStreamType Output { get; } = new("Output");
    public static AutomationJobStreamType Warning { get; } = new("Warning");
    public static AutomationJobStreamType Error { get; } = new("Error");
    public static AutomationJobStreamType Debug { get; } = new("Debug");
    public static AutomationJobStreamType Verbose { get; } = new("Verbose");
    public static AutomationJobStreamType Any { get; } = new("Any");

    public static bool operator ==(AutomationJobStreamType left, AutomationJobStreamType right) => left.Equals(right);
    public static bool operator !=(AutomationJobStreamType left, AutomationJobStreamType right) => !left.Equals(right);
    public static implicit operator AutomationJobStreamType(string value) => new(value);
    public override bool Equals(object? obj) => obj is AutomationJobStreamType other && Equals(other);
    public bool Equals(AutomationJobStreamType other) => string.Equals(_value, other._value, StringComparison.OrdinalIgnoreCase);
    public override int GetHashCode() => _value is null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(_value);
    public override string ToString() => _value;
}

public readonly struct AutomationScheduleFrequency : IEquatable<AutomationScheduleFrequency>
{
    private readonly string _value;

    public AutomationScheduleFrequency(string value) => _value = value ?? throw new ArgumentNullException(nameof(value));

    public static AutomationScheduleFrequency OneTime { get; } = new("OneTime");
    public static AutomationScheduleFrequency Day { get; } = new("Day");
    public static AutomationScheduleFrequency Hour { get; } = new("Hour");
    public static AutomationScheduleFrequency Week { get; } = new("Week");
    public static AutomationScheduleFrequency Month { get; } = new("Month");
    public static AutomationScheduleFrequency Minute { get; } = new("Minute");

    public static bool operator ==(AutomationScheduleFrequency left, AutomationScheduleFrequency right) => left.Equals(right);
    public static bool operator !=(AutomationScheduleFrequency left, AutomationScheduleFrequency right) => !left.Equals(right);
    public static implicit operator AutomationScheduleFrequency(string value) => new(value);
    public override bool Equals(object? obj) => obj is AutomationScheduleFrequency other && Equals(other);
    public bool Equals(AutomationScheduleFrequency other) => string.Equals(_value, other._value, StringComparison.OrdinalIgnoreCase);
    public override int GetHashCode() => _value is null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(_value);
    public override string ToString() => _value;
}

/// <summary>
/// Unlike the other structs here, this one has no named days. The library's AutomationDayOfWeek
/// offers Monday to Sunday as static values, but here a value can only come from a string.
/// </summary>
public readonly struct AutomationDayOfWeek : IEquatable<AutomationDayOfWeek>
{
    private readonly string _value;

    public AutomationDayOfWeek(string value) => _value = value ?? throw new ArgumentNullException(nameof(value));

    public static bool operator ==(AutomationDayOfWeek left, AutomationDayOfWeek right) => left.Equals(right);
    public static bool operator !=(AutomationDayOfWeek left, AutomationDayOfWeek right) => !left.Equals(right);
    public static implicit operator AutomationDayOfWeek(string value) => new(value);
    public override bool Equals(object? obj) => obj is AutomationDayOfWeek other && Equals(other);
    public bool Equals(AutomationDayOfWeek other) => string.Equals(_value, other._value, StringComparison.OrdinalIgnoreCase);
    public override int GetHashCode() => _value is null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(_value);
    public override string ToString() => _value;
}
