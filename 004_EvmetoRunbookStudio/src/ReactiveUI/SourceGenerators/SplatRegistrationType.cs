/*
 * Names the registration choices: none, lazy singleton, constant or per request.
 */
namespace ReactiveUI.SourceGenerators;

internal enum SplatRegistrationType
{
    None,
    LazySingleton,
    Constant,
    PerRequest
}
