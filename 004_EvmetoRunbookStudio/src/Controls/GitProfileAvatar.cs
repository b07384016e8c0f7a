using System.Windows;
using System.Windows.Controls;
using Evmeto.RunbookStudio.Models.Team;

namespace Evmeto.RunbookStudio.Controls
{
    /// <summary>
    /// Shows a git profile by the initials of its user name, e.g. "Jane Doe" as "JD".
    /// </summary>
    public class GitProfileAvatar : ContentControl
    {
        public static readonly DependencyProperty ProfileProperty =
            DependencyProperty.Register(nameof(Profile),
                typeof(GitProfile),
                typeof(GitProfileAvatar),
                new PropertyMetadata(null, (d, e) => ((GitProfileAvatar)d).Content = Initials(e.NewValue as GitProfile)));

        public GitProfile Profile
        {
            get { return (GitProfile)GetValue(ProfileProperty); }
            set { SetValue(ProfileProperty, value); }
        }

        private static string Initials(GitProfile profile)
        {
            // Falls back on the profile name when no user name is set; no profile shows nothing.
            var name = string.IsNullOrWhiteSpace(profile?.Name) ? profile?.ProfileName : profile.Name;
            if (string.IsNullOrWhiteSpace(name))
            {
                return string.Empty;
            }

            var initials = name.Split(' ', StringSplitOptions.RemoveEmptyEntries)
                .Take(2)
                .Select(part => char.ToUpperInvariant(part[0]));

            return string.Concat(initials);
        }
    }
}
