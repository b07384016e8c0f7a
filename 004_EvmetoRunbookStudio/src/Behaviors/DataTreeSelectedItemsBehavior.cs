/*
 * Links a bindable SelectedData value to the selection of a XamDataTree in both directions, with
 * one item travelling each way. Setting SelectedData replaces the tree's selected data items with
 * that one item, or with none. A change in the tree's selected nodes scrolls the first selected
 * node into view and copies its data object back into SelectedData.
 */
using System.Windows;
using Infragistics.Controls.Menus;
using Microsoft.Xaml.Behaviors;

namespace Evmeto.RunbookStudio.Behaviors;

        /// <summary>
        ///     Represents a behavior that provides support for selecting multiple items in a XamDataTree control.
        /// </summary>
        public class DataTreeSelectedItemsBehavior : Behavior<XamDataTree>
        {
            /// <summary>
            /// Registered with UIPropertyMetadata, so a binding on it is one-way unless the binding
            /// asks for TwoWay.
            /// </summary>
            public static readonly DependencyProperty SelectedDataProperty = DependencyProperty.Register(nameof(SelectedData), typeof(object), typeof(DataTreeSelectedItemsBehavior), new UIPropertyMetadata(null, OnSelectedDataChanged));

            public object? SelectedData
            {
                get => GetValue(SelectedDataProperty);

                set => SetValue(SelectedDataProperty, value);
            }

            protected override void OnAttached()
            {
                base.OnAttached();

                AssociatedObject.SelectedNodesCollectionChanged += SelectedNodesCollectionChanged;
            }

            protected override void OnDetaching()
            {
                base.OnDetaching();

                AssociatedObject.SelectedNodesCollectionChanged -= SelectedNodesCollectionChanged;
            }

            private static void OnSelectedDataChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
            {
                if (sender is not DataTreeSelectedItemsBehavior behavior)
                {
                    return;
                }

                var tree = behavior.AssociatedObject;
                if (tree == null)
                {
                    return;
                }

                // A null value gives an empty array, which clears the tree's selection; any other
                // value gives a one-element array.
                List<object> itemList = new();

                if (e.NewValue != null)
                {
                    itemList.Add(e.NewValue);
                }

                tree.SetValue(XamDataTree.SelectedDataItemsProperty, itemList.ToArray());
            }

            private void SelectedNodesCollectionChanged(object? source, NodeSelectionEventArgs e)
            {
                var selected = e.CurrentSelectedNodes.FirstOrDefault();

                // An empty selection returns here, so SelectedData keeps its previous value
                // instead of becoming null.
                if (selected == null)
                {
                    return;
                }

                // Ensure selected node is always in view (vertically at least)
                AssociatedObject.ScrollNodeIntoView(selected);

                SelectedData = e.CurrentSelectedNodes.Select(x => x.Data)
                                .FirstOrDefault();
            }
}
