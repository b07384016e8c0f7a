// Stand-in for the control library's XamDataTree on WPF's TreeView: nodes (XamDataTreeNode, a
// TreeViewItem) carry their data item; NodeLayouts give a data type's node template and child collection
// property (a base type's layout serves its derived types) and the template a node shows in edit mode;
// the tree keeps the active node and selected data items and raises the selection and edit events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Infragistics.Controls.Menus
{
    public class XamDataTree : TreeView
    {
        public static readonly DependencyProperty SelectedDataItemsProperty =
            DependencyProperty.Register("SelectedDataItems", typeof(object[]), typeof(XamDataTree),
                new PropertyMetadata(null, OnSelectedDataItemsChanged));

        public static readonly DependencyProperty ActiveNodeProperty =
            DependencyProperty.Register(nameof(ActiveNode), typeof(XamDataTreeNode), typeof(XamDataTree),
                new PropertyMetadata(null, OnActiveNodeChanged));

        public ObservableCollection<NodeLayout> GlobalNodeLayouts { get; } = new ObservableCollection<NodeLayout>();

        /// <summary>The node that has the focus of the tree; selecting a node makes it active.</summary>
        public XamDataTreeNode? ActiveNode
        {
            get => (XamDataTreeNode?)GetValue(ActiveNodeProperty);
            set => SetValue(ActiveNodeProperty, value);
        }

        /// <summary>The data item of the active node.</summary>
        public object? ActiveDataItem => ActiveNode?.Data;

        public event EventHandler<NodeSelectionEventArgs>? SelectedNodesCollectionChanged;

        public event EventHandler<ActiveNodeChangedEventArgs>? ActiveNodeChanged;

        /// <summary>Raised when a node leaves edit mode: Enter, or the keyboard focus leaving the node.</summary>
        public event EventHandler<NodeEventArgs>? NodeExitedEditMode;

        public void ScrollNodeIntoView(XamDataTreeNode node)
        {
            node?.BringIntoView();
        }

        /// <summary>
        /// Makes the node active and shows its layout's editor template, focused once it is built; edit
        /// mode ends on Enter or when the keyboard focus leaves the node.
        /// </summary>
        public void EnterEditMode(XamDataTreeNode? node)
        {
            if (node == null)
                return;

            ActiveNode = node;
            node.IsInEditMode = true;
            node.HeaderTemplate = node.Layout?.EditorTemplate ?? node.HeaderTemplate;
            node.Dispatcher.BeginInvoke(DispatcherPriority.Input, () => (FindEditor(node) ?? node).Focus());
        }

        /// <summary>The first control in the node's own visuals (not its child nodes) that takes the focus.</summary>
        private static Control? FindEditor(DependencyObject parent)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is XamDataTreeNode)
                    continue;
                if (child is Control { Focusable: true, IsTabStop: true } control)
                    return control;
                Control? found = FindEditor(child);
                if (found != null)
                    return found;
            }

            return null;
        }

        internal void OnNodeExitedEditMode(XamDataTreeNode node)
        {
            NodeExitedEditMode?.Invoke(this, new NodeEventArgs(node));
        }

        protected override DependencyObject GetContainerForItemOverride() => new XamDataTreeNode();

        protected override bool IsItemItsOwnContainerOverride(object item) => item is XamDataTreeNode;

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            ((XamDataTreeNode)element).Prepare(this, item);
        }

        internal NodeLayout? FindLayout(object? item)
        {
            if (item == null)
                return null;

            // The layout of the item's own type, else of its nearest base type that has one.
            for (Type? type = item.GetType(); type != null; type = type.BaseType)
            {
                NodeLayout? layout = GlobalNodeLayouts.FirstOrDefault(candidate => string.Equals(candidate.TargetTypeName, type.Name, StringComparison.Ordinal));
                if (layout != null)
                    return layout;
            }

            return null;
        }

        internal void OnNodeSelected(XamDataTreeNode node)
        {
            ActiveNode = node;
            SelectedNodesCollectionChanged?.Invoke(this, new NodeSelectionEventArgs(new[] { node }));
        }

        private static void OnActiveNodeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var tree = (XamDataTree)d;
            tree.ActiveNodeChanged?.Invoke(tree, new ActiveNodeChangedEventArgs((XamDataTreeNode?)e.NewValue));
        }

        private static void OnSelectedDataItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var tree = (XamDataTree)d;
            var items = e.NewValue as object[];
            if (items == null || items.Length == 0)
            {
                if (tree.ActiveNode != null)
                    tree.ActiveNode.IsSelected = false;
                return;
            }

            XamDataTreeNode? node = FindNode(tree, items[0]);
            if (node != null)
                node.IsSelected = true;
        }

        private static XamDataTreeNode? FindNode(ItemsControl parent, object data)
        {
            foreach (object item in parent.Items)
            {
                if (parent.ItemContainerGenerator.ContainerFromItem(item) is not XamDataTreeNode node)
                    continue;
                if (Equals(node.Data, data))
                    return node;
                XamDataTreeNode? child = FindNode(node, data);
                if (child != null)
                    return child;
            }

            return null;
        }
    }

    public class XamDataTreeNode : TreeViewItem
    {
        private XamDataTree? _tree;

        /// <summary>The data item this node shows.</summary>
        public object? Data { get; private set; }

        internal bool IsInEditMode { get; set; }

        internal NodeLayout? Layout { get; private set; }

        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsKeyboardFocusWithinChanged(e);
            if (!(bool)e.NewValue)
                ExitEditMode();
        }

        /// <summary>Enter ends edit mode; focusing the node first lets the editor hand its text on.</summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (IsInEditMode && e.Key == Key.Enter)
            {
                Focus();
                ExitEditMode();
                e.Handled = true;
                return;
            }

            base.OnKeyDown(e);
        }

        private void ExitEditMode()
        {
            if (!IsInEditMode)
                return;

            IsInEditMode = false;
            HeaderTemplate = Layout?.ItemTemplate;
            _tree?.OnNodeExitedEditMode(this);
        }

        internal void Prepare(XamDataTree tree, object item)
        {
            _tree = tree;
            Data = item;
            NodeLayout? layout = Layout = tree.FindLayout(item);
            if (layout == null)
                return;

            // The layout's template binds against the node (e.g. {Binding Data}), its Key names the
            // data item's child collection.
            Header = new NodeTemplateContext(this);
            if (layout.ItemTemplate != null)
                HeaderTemplate = layout.ItemTemplate;
            if (!string.IsNullOrEmpty(layout.Key))
                SetBinding(ItemsSourceProperty, new Binding(layout.Key) { Source = item });
        }

        protected override DependencyObject GetContainerForItemOverride() => new XamDataTreeNode();

        protected override bool IsItemItsOwnContainerOverride(object item) => item is XamDataTreeNode;

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            if (_tree != null)
                ((XamDataTreeNode)element).Prepare(_tree, item);
        }

        protected override void OnSelected(RoutedEventArgs e)
        {
            base.OnSelected(e);
            if (ReferenceEquals(e.OriginalSource, this))
                _tree?.OnNodeSelected(this);
        }
    }

    /// <summary>What a node template binds against: the node's data item.</summary>
    internal sealed class NodeTemplateContext
    {
        internal NodeTemplateContext(XamDataTreeNode node)
        {
            Node = node;
        }

        public XamDataTreeNode Node { get; }

        public object? Data => Node.Data;
    }

    /// <summary>How nodes of one data type are shown: template and child collection property (Key).</summary>
    public class NodeLayout
    {
        public string? Key { get; set; }

        public string? TargetTypeName { get; set; }

        public DataTemplate? ItemTemplate { get; set; }

        /// <summary>What a node shows while in edit mode, bound against the node as ItemTemplate is.</summary>
        public DataTemplate? EditorTemplate { get; set; }
    }

    public class NodeSelectionEventArgs : EventArgs
    {
        public NodeSelectionEventArgs(IList<XamDataTreeNode> currentSelectedNodes)
        {
            CurrentSelectedNodes = new ReadOnlyCollection<XamDataTreeNode>(currentSelectedNodes);
        }

        public ReadOnlyCollection<XamDataTreeNode> CurrentSelectedNodes { get; }
    }

    public class ActiveNodeChangedEventArgs : EventArgs
    {
        public ActiveNodeChangedEventArgs(XamDataTreeNode? newActiveTreeNode)
        {
            NewActiveTreeNode = newActiveTreeNode;
        }

        public XamDataTreeNode? NewActiveTreeNode { get; }
    }

    public class NodeEventArgs : EventArgs
    {
        public NodeEventArgs(XamDataTreeNode node)
        {
            Node = node;
        }

        public XamDataTreeNode Node { get; }
    }
}
