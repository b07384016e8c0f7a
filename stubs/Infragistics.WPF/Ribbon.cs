// Stand-in for the control library's ribbon (namespace Infragistics.Windows.Ribbon) on plain WPF controls:
// XamRibbonWindow (Window), RibbonWindowContentHost (ribbon above the content), XamRibbon (a TabControl of
// RibbonTabItems with the application menu and quick access toolbar above the tabs), ApplicationMenu2010
// (Menu) and its items (MenuItem), RibbonTabItem (TabItem of RibbonGroups), RibbonGroup (a captioned row of
// tools), ButtonTool (Button), MenuTool (MenuItem), ComboEditorTool (ComboBox with Value), QuickAccessToolbar
// (ToolBar) and GalleryTool (a ListBox of GalleryItems in GalleryItemGroups that raises ItemClicked).
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;
using Infragistics.Windows.Controls;
using Infragistics.Windows.Ribbon.Events;

namespace Infragistics.Windows.Ribbon
{
    public class XamRibbonWindow : Window
    {
    }

    /// <summary>Shows the Ribbon above the window's content.</summary>
    public class RibbonWindowContentHost : ContentControl
    {
        /// <summary>
        /// The host here shows only the Ribbon and the content. The library's content host also
        /// takes a status bar.
        /// </summary>
        public static readonly DependencyProperty RibbonProperty =
            DependencyProperty.Register(nameof(Ribbon), typeof(XamRibbon), typeof(RibbonWindowContentHost),
                new PropertyMetadata(null, OnRibbonChanged));

        public RibbonWindowContentHost()
        {
            var root = new FrameworkElementFactory(typeof(DockPanel));
            var ribbon = new FrameworkElementFactory(typeof(ContentPresenter));
            ribbon.SetValue(DockPanel.DockProperty, Dock.Top);
            ribbon.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(RibbonProperty));
            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            root.AppendChild(ribbon);
            root.AppendChild(content);
            Template = new ControlTemplate(typeof(RibbonWindowContentHost)) { VisualTree = root };
        }

        public XamRibbon? Ribbon
        {
            get => (XamRibbon?)GetValue(RibbonProperty);
            set => SetValue(RibbonProperty, value);
        }

        protected override IEnumerator LogicalChildren
        {
            get
            {
                var children = new ArrayList();
                if (Content != null)
                    children.Add(Content);
                if (Ribbon != null)
                    children.Add(Ribbon);
                return children.GetEnumerator();
            }
        }

        private static void OnRibbonChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var host = (RibbonWindowContentHost)d;
            if (e.OldValue != null)
                host.RemoveLogicalChild(e.OldValue);
            if (e.NewValue != null)
                host.AddLogicalChild(e.NewValue);
        }
    }

    /// <summary>Tabs of tools, with the application menu and the quick access toolbar above them.</summary>
    public class XamRibbon : TabControl
    {
        /// <summary>
        /// The ribbon here is a tab strip under a row holding the application menu and the quick
        /// access toolbar. The library's contextual tab groups, minimizing and key tips are absent.
        /// </summary>
        public static readonly DependencyProperty ApplicationMenu2010Property =
            DependencyProperty.Register(nameof(ApplicationMenu2010), typeof(ApplicationMenu2010), typeof(XamRibbon),
                new PropertyMetadata(null, OnLogicalChildChanged));

        public static readonly DependencyProperty QuickAccessToolbarProperty =
            DependencyProperty.Register(nameof(QuickAccessToolbar), typeof(QuickAccessToolbar), typeof(XamRibbon),
                new PropertyMetadata(null, OnLogicalChildChanged));

        public XamRibbon()
        {
            var root = new FrameworkElementFactory(typeof(DockPanel));
            var top = new FrameworkElementFactory(typeof(StackPanel));
            top.SetValue(DockPanel.DockProperty, Dock.Top);
            top.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            var menu = new FrameworkElementFactory(typeof(ContentPresenter));
            menu.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(ApplicationMenu2010Property));
            var toolbar = new FrameworkElementFactory(typeof(ContentPresenter));
            toolbar.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(QuickAccessToolbarProperty));
            top.AppendChild(menu);
            top.AppendChild(toolbar);
            var tabs = new FrameworkElementFactory(typeof(TabPanel));
            tabs.SetValue(DockPanel.DockProperty, Dock.Top);
            tabs.SetValue(Panel.IsItemsHostProperty, true);
            var selected = new FrameworkElementFactory(typeof(ContentPresenter));
            selected.Name = "PART_SelectedContentHost";
            selected.SetValue(ContentPresenter.ContentSourceProperty, "SelectedContent");
            root.AppendChild(top);
            root.AppendChild(tabs);
            root.AppendChild(selected);
            Template = new ControlTemplate(typeof(XamRibbon)) { VisualTree = root };
            Tabs = new LogicalChildCollection<RibbonTabItem>(AddLogicalChild, RemoveLogicalChild);
            ItemsSource = Tabs;
        }

        public ApplicationMenu2010? ApplicationMenu2010
        {
            get => (ApplicationMenu2010?)GetValue(ApplicationMenu2010Property);
            set => SetValue(ApplicationMenu2010Property, value);
        }

        public QuickAccessToolbar? QuickAccessToolbar
        {
            get => (QuickAccessToolbar?)GetValue(QuickAccessToolbarProperty);
            set => SetValue(QuickAccessToolbarProperty, value);
        }

        public ObservableCollection<RibbonTabItem> Tabs { get; }

        protected override IEnumerator LogicalChildren
        {
            get
            {
                var children = new ArrayList();
                if (ApplicationMenu2010 != null)
                    children.Add(ApplicationMenu2010);
                if (QuickAccessToolbar != null)
                    children.Add(QuickAccessToolbar);
                foreach (RibbonTabItem tab in Tabs)
                    children.Add(tab);
                return children.GetEnumerator();
            }
        }

        private static void OnLogicalChildChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ribbon = (XamRibbon)d;
            if (e.OldValue != null)
                ribbon.RemoveLogicalChild(e.OldValue);
            if (e.NewValue != null)
                ribbon.AddLogicalChild(e.NewValue);
        }
    }

    public class ApplicationMenu2010 : Menu
    {
    }

    public class ApplicationMenu2010Item : MenuItem
    {
    }

    public class QuickAccessToolbar : ToolBar
    {
    }

    /// <summary>A ribbon tab; its content is its RibbonGroups, shown side by side.</summary>
    [ContentProperty(nameof(RibbonGroups))]
    public class RibbonTabItem : TabItem
    {
        public RibbonTabItem()
        {
            var groups = new ItemsControl { ItemsSource = RibbonGroups };
            groups.ItemsPanel = HorizontalPanel();
            Content = groups;
        }

        public ObservableCollection<RibbonGroup> RibbonGroups { get; } = new ObservableCollection<RibbonGroup>();

        internal static ItemsPanelTemplate HorizontalPanel()
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            return new ItemsPanelTemplate(panel);
        }
    }

    /// <summary>A captioned row of tools.</summary>
    public class RibbonGroup : HeaderedItemsControl
    {
        public static readonly DependencyProperty CaptionProperty =
            DependencyProperty.Register(nameof(Caption), typeof(string), typeof(RibbonGroup),
                new PropertyMetadata(null, (d, e) => ((RibbonGroup)d).Header = e.NewValue));

        /// <summary>
        /// Tools stay in one fixed horizontal row here. In the library, groups resize and collapse
        /// their tools as the ribbon narrows.
        /// </summary>
        public RibbonGroup()
        {
            ItemsPanel = RibbonTabItem.HorizontalPanel();
        }

        public string? Caption
        {
            get => (string?)GetValue(CaptionProperty);
            set => SetValue(CaptionProperty, value);
        }
    }

    /// <summary>A button whose Caption is its content unless content is set.</summary>
    public class ButtonTool : Button
    {
        /// <summary>
        /// Caption fills Content only while the content is unset or still equals the old caption.
        /// This stub has no large or small images, which the library's ButtonTool shows with its
        /// caption.
        /// </summary>
        public static readonly DependencyProperty CaptionProperty =
            DependencyProperty.Register(nameof(Caption), typeof(string), typeof(ButtonTool),
                new PropertyMetadata(null, OnCaptionChanged));

        public string? Caption
        {
            get => (string?)GetValue(CaptionProperty);
            set => SetValue(CaptionProperty, value);
        }

        private static void OnCaptionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var tool = (ButtonTool)d;
            if (tool.Content == null || Equals(tool.Content, e.OldValue))
                tool.Content = e.NewValue;
        }
    }

    /// <summary>A menu item whose Caption is its header.</summary>
    public class MenuTool : MenuItem
    {
        public static readonly DependencyProperty CaptionProperty =
            DependencyProperty.Register(nameof(Caption), typeof(string), typeof(MenuTool),
                new PropertyMetadata(null, (d, e) => ((MenuTool)d).Header = e.NewValue));

        public string? Caption
        {
            get => (string?)GetValue(CaptionProperty);
            set => SetValue(CaptionProperty, value);
        }
    }

    /// <summary>A combo box with a Caption whose Value is its selected item.</summary>
    public class ComboEditorTool : ComboBox
    {
        public static readonly DependencyProperty CaptionProperty =
            DependencyProperty.Register(nameof(Caption), typeof(string), typeof(ComboEditorTool), new PropertyMetadata(null));

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(object), typeof(ComboEditorTool),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    (d, e) => ((ComboEditorTool)d).SelectedItem = e.NewValue));

        public string? Caption
        {
            get => (string?)GetValue(CaptionProperty);
            set => SetValue(CaptionProperty, value);
        }

        public object? Value
        {
            get => GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            SetCurrentValue(ValueProperty, SelectedItem);
        }
    }

    /// <summary>
    /// A gallery of items (ListBox of GalleryItems, grouped by GalleryItemGroup.ItemKeys); choosing an item
    /// raises ItemClicked. Items hides ListBox.Items: it is the gallery's own collection, shown by the list.
    /// </summary>
    public class GalleryTool : ListBox
    {
        /// <summary>
        /// These column limits are registered but read by nothing here, and Groups and ItemSettings
        /// are ignored too. Items show as one flat list rather than in the library's grouped
        /// drop-down laid out in columns.
        /// </summary>
        public static readonly DependencyProperty MinDropDownColumnsProperty =
            DependencyProperty.Register("MinDropDownColumns", typeof(int), typeof(GalleryTool), new FrameworkPropertyMetadata(1));

        public static readonly DependencyProperty MaxDropDownColumnsProperty =
            DependencyProperty.Register("MaxDropDownColumns", typeof(int), typeof(GalleryTool), new FrameworkPropertyMetadata(1));

        public GalleryTool()
        {
            ItemsSource = Items;
        }

        public new ObservableCollection<GalleryItem> Items { get; } = new ObservableCollection<GalleryItem>();

        public ObservableCollection<GalleryItemGroup> Groups { get; } = new ObservableCollection<GalleryItemGroup>();

        public GalleryItemSettings? ItemSettings { get; set; }

        public event EventHandler<GalleryItemEventArgs>? ItemClicked;

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (SelectedItem is GalleryItem item)
            {
                ItemClicked?.Invoke(this, new GalleryItemEventArgs(item));
                SelectedItem = null;
            }
        }
    }

    public class GalleryItem
    {
        public string Key { get; set; } = string.Empty;

        public object? Tag { get; set; }

        public ImageSource? Image { get; set; }

        public override string ToString() => Key;
    }

    public class GalleryItemGroup
    {
        public string? Title { get; set; }

        /// <summary>Keys of the gallery's items that belong to this group.</summary>
        public ObservableCollection<string> ItemKeys { get; } = new ObservableCollection<string>();
    }

    public class GalleryItemSettings
    {
        public GalleryItemTextDisplayMode TextDisplayMode { get; set; }
    }

    /// <summary>
    /// Only OnlyInDropDown exists here, while the library's enum has further text display modes.
    /// </summary>
    public enum GalleryItemTextDisplayMode
    {
        OnlyInDropDown
    }
}

namespace Infragistics.Windows.Ribbon.Events
{
    public class GalleryItemEventArgs : EventArgs
    {
        public GalleryItemEventArgs(Infragistics.Windows.Ribbon.GalleryItem item)
        {
            Item = item;
        }

        public Infragistics.Windows.Ribbon.GalleryItem Item { get; }
    }
}
