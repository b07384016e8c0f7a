// Stands in for the Ensure.That package: a check's options, as a function that is given the exception
// the check is about to throw and returns the exception to throw instead.
namespace EnsureThat;

public delegate Exception OptsFn(Exception exception);
