using DynamicData;
using System;

namespace Evmeto.RunbookStudio.VersionControl
{
	/// <summary>
	/// Provides an interface for interacting with physical files in the repository.
	/// </summary>
	public interface IGitFileService : IDisposable
	{
		/// <summary>
		/// Connects to the set of files using a builder pattern.
		/// </summary>
		/// <param name="predicate">The predicate used to filter the resulting set.</param>
		IObservable<IChangeSet<GitFileSystemInfo, string>> Connect(Func<GitFileSystemInfo, bool> predicate = null);
	}
}
