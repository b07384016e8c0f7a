using System.ComponentModel;

namespace Evmeto.RunbookStudio.VersionControl
{
    /// <summary>
    /// Enumerates the types of change to a file.
    /// </summary>
    public enum GitChangeKind
    {
        /// <summary>
        /// The file has been added.
        /// </summary>
        [Description("Added")]
        Added,

        /// <summary>
        /// The file is conflicted.
        /// </summary>
        [Description("Conflicted")]
        Conflicted,

        /// <summary>
        /// The file has been copied.
        /// </summary>
        [Description("Copied")]
        Copied,

        /// <summary>
        /// The file has been deleted.
        /// </summary>
        [Description("Deleted")]
        Deleted,

        /// <summary>
        /// The file has been ignored.
        /// </summary>
        [Description("Ignored")]
        Ignored,

        /// <summary>
        /// The file has been modified.
        /// </summary>
        [Description("Modified")]
        Modified,

        /// <summary>
        /// The file has been renamed.
        /// </summary>
        [Description("Renamed")]
        Renamed,

        /// <summary>
        /// The file's type has been changed.
        /// </summary>
        [Description("Type Changed")]
        TypeChanged,

        /// <summary>
        /// The file is unchanged.
        /// </summary>
        [Description("Unmodified")]
        Unmodified,

        /// <summary>
        /// The file is unreadable.
        /// </summary>
        [Description("Unreadable")]
        Unreadable,

        /// <summary>
        /// The file is untracked.
        /// </summary>
        [Description("Untracked")]
        Untracked
    }
}
