/*
 * Keeps a cache of every directory and file under the active repository's folder, keyed by full
 * path. The base class is given a one-second TimeSpan and calls OnUpdate with the cache. OnUpdate
 * clears the cache when there is no existing repository folder. Otherwise it walks the tree with
 * ListFileSystemInfo and reconciles the cache against that snapshot in one Edit.
 */
using System.IO;
using DynamicData;
using EnsureThat;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Extensions;
using NLog;

namespace Evmeto.RunbookStudio.VersionControl.Core;

public sealed class GitFileService : GitUpdateServiceBase<GitFileSystemInfo>, IGitFileService
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    private static readonly FileSystemInfoComparer Comparer = new FileSystemInfoComparer();

    private readonly IFileService _fileService;

    public GitFileService(ITeamService teamService, IFileService fileService, IGitClient gitClient) :
        base(TimeSpan.FromSeconds(1), teamService, gitClient)
    {
        _fileService = Ensure.Any.IsNotNull(fileService, nameof(fileService));
    }

    protected override Func<GitFileSystemInfo, string> KeySelector()
    {
        return fileSystemInfo => fileSystemInfo.FullPath;
    }

    protected override void OnUpdate(ISourceCache<GitFileSystemInfo, string> cache)
    {
        try
        {
            var path = ActiveRepository?.Path;
            if (path.IsNullOrEmpty() || !_fileService.FolderExists(path))
            {
                cache.Clear();
                return;
            }

            var files = ListFileSystemInfo(path);

            // One Edit delivers removals and additions as a single change set. Comparer decides
            // which cached entries are gone and which walked entries are new or changed.
            cache.Edit(updater =>
            {
                var toRemove = updater.Items
                    .Except(files, Comparer)
                    .ToList();
                updater.Remove(toRemove);

                var toAddOrUpdate = files.Except(updater.Items, Comparer);
                updater.AddOrUpdate(toAddOrUpdate);
            });
        }
        catch (VersionControlException ex)
        {
            Logger.Warn("Failed to refresh repository file information. " + ex.Message);
        }
    }

    private static ICollection<GitFileSystemInfo> ListFileSystemInfo(string path)
    {
        var info = new List<GitFileSystemInfo>();
        // An explicit stack walks the tree depth-first without recursion. For example, a root
        // holding folders A and B and a file f yields A, B and f first. The contents of B then
        // come before those of A, because B is popped first.
        var stack = new Stack<DirectoryInfo>();

        stack.Push(new DirectoryInfo(path));

        while (stack.Any())
        {
            var current = stack.Pop();

            // Only hidden SHOULD exclude, so as contents are ignored, not just the folder being hidden
            var dirs = current.GetDirectories().Where(x => !x.IsHidden());
            foreach (var dir in dirs)
            {
                info.Add(new GitFileSystemInfo(dir));
                stack.Push(dir);
            }
            
            var files = current.GetFiles();
            info.AddRange(files.Select(x => new GitFileSystemInfo(x)));
        }

        return info;
    }
}
