using System.Windows;
using System.Windows.Controls;
using Evmeto.RunbookStudio.Models.Team;
using Infragistics.Windows.Ribbon;

namespace Evmeto.RunbookStudio.Controls
{
    /// <summary>
    /// Ribbon menu that lists the git profiles by name; choosing one makes it SelectedItem, and
    /// the menu shows the selected profile's name as its header.
    /// </summary>
    public class GitProfileMenuTool : MenuTool
    {
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register(nameof(SelectedItem),
                typeof(object),
                typeof(GitProfileMenuTool),
                new FrameworkPropertyMetadata(null,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    (d, e) => ((GitProfileMenuTool)d).Header = (e.NewValue as GitProfile)?.ProfileName));

        public GitProfileMenuTool()
        {
            DisplayMemberPath = nameof(GitProfile.ProfileName);
            AddHandler(MenuItem.ClickEvent, new RoutedEventHandler(OnItemClick));
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        private void OnItemClick(object sender, RoutedEventArgs e)
        {
            // Clicks on the tool itself only open it; a click on one of its items selects the
            // profile that item stands for.
            if (e.OriginalSource is MenuItem item && !ReferenceEquals(item, this))
            {
                var profile = ItemContainerGenerator.ItemFromContainer(item);
                if (profile != DependencyProperty.UnsetValue)
                {
                    SelectedItem = profile;
                }
            }
        }
    }
}
