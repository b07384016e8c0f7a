/*
 * Searches the WPF visual tree in both directions. FindAncestor climbs parent links from an
 * element, and the element itself counts as a candidate. FindChildren walks down depth-first and
 * yields every matching descendant lazily. FindChild and TryFindChild build on FindChildren to
 * return the first match, with different behaviour when nothing matches.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using EnsureThat;

namespace Evmeto.RunbookStudio.Extensions
{
    public static class DependencyObjectExtensions
    {
        /// <summary>
        /// Returns null when the start is null or no element up to the root satisfies the
        /// condition.
        /// </summary>
        public static DependencyObject? FindAncestor(this DependencyObject? child, Predicate<DependencyObject> condition)
        {
            Ensure.Any.IsNotNull(condition);

            while (child is not null)
            {
                if (condition(child))
                {
                    return child;
                }

                child = VisualTreeHelper.GetParent(child);
            }
            return null;
        }

        public static T FindChild<T>(this DependencyObject parent) where T : DependencyObject
        {
            return FindChild<T>(parent, child => true);
        }

        /// <summary>
        /// Throws InvalidOperationException from First when no descendant matches; use TryFindChild
        /// when absence is expected.
        /// </summary>
        public static T FindChild<T>(this DependencyObject parent, Func<T, bool> predicate) where T : DependencyObject
        {
            return FindChildren(parent, predicate).First();
        }

        /// <summary>
        /// Runs lazily, so nothing is searched until the result is enumerated. Non-visual parents
        /// yield nothing. A null predicate accepts every T.
        /// </summary>
        public static IEnumerable<T> FindChildren<T>(this DependencyObject parent, Func<T, bool>? predicate = null) where T : DependencyObject
        {
            var children = new List<DependencyObject>();
            if (parent is Visual || parent is Visual3D)
            {
                var childrenCount = VisualTreeHelper.GetChildrenCount(parent);
                for (int i = 0; i < childrenCount; i++)
                {
                    children.Add(VisualTreeHelper.GetChild(parent, i));
                }
            }

            // Pre-order: a matching child is yielded before its own descendants. The search
            // recurses into every child whether or not it matched, so nested matches are returned
            // too.
            foreach (var child in children)
            {
                if (child is T castChild)
                {
                    if (predicate?.Invoke(castChild) ?? true)
                    {
                        yield return castChild;
                    }
                }

                foreach (T grandChild in FindChildren(child, predicate))
                {
                    yield return grandChild;
                }
            }
        }

        public static bool TryCast<TElement>(this DependencyObject dependencyObject, out TElement element) where TElement : UIElement
        {
            if (dependencyObject is TElement typedElement)
            {
                element = typedElement;
                return true;
            }

            element = null!;
            return false;
        }

        public static bool TryFindChild<T>(this DependencyObject parent, out T foundChild) where T : DependencyObject
        {
            return TryFindChild(parent, child => true, out foundChild);
        }

        /// <summary>
        /// Materialises the whole subtree's matches before taking the first, and sets foundChild to
        /// null when the result is false.
        /// </summary>
        public static bool TryFindChild<T>(this DependencyObject parent, Func<T, bool> predicate, out T foundChild) where T : DependencyObject
        {
            foundChild = null!;
            var children = FindChildren(parent, predicate).ToList();
            if (!children.Any())
            {
                return false;
            }

            foundChild = children.First();
            return true;
        }
    }
}
