// Stand-in helper for the control library's panes and thumbs: a collection whose items the owning control
// takes as logical children, so names, bindings and inherited values reach them (namespace
// Infragistics.Windows.Controls, which 004 imports).
using System;
using System.Collections.ObjectModel;

namespace Infragistics.Windows.Controls
{
    internal sealed class LogicalChildCollection<T> : ObservableCollection<T>
        where T : class
    {
        private readonly Action<object> _add;
        private readonly Action<object> _remove;

        internal LogicalChildCollection(Action<object> add, Action<object> remove)
        {
            _add = add;
            _remove = remove;
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            _add(item);
        }

        protected override void SetItem(int index, T item)
        {
            _remove(this[index]);
            base.SetItem(index, item);
            _add(item);
        }

        protected override void RemoveItem(int index)
        {
            _remove(this[index]);
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (T item in this)
                _remove(item);
            base.ClearItems();
        }
    }
}
