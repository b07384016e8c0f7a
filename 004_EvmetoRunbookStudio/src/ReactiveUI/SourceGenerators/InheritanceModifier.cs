/*
 * Names the inheritance modifier choices: none, virtual, override or new.
 */
namespace ReactiveUI.SourceGenerators;

internal enum InheritanceModifier
{
    None,
    Virtual,
    Override,
    New,
}
