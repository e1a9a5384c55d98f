/*
 * Extends TreeView with a bindable SelectedDataItem dependency property, because
 * TreeView.SelectedItem is read-only and cannot be a binding target. A handler attached in the
 * constructor copies each non-null selection into it. Clearing the selection leaves the last item
 * in place, and writing SelectedDataItem does not select a node.
 */
using System.Windows;
using System.Windows.Controls;

namespace WpfCommonInstaller.Infrastructure
{
    public class ExtendedTreeView : TreeView
    {
        public ExtendedTreeView()
            : base()
        {
            this.SelectedItemChanged +=
                new RoutedPropertyChangedEventHandler<object>(OnSelectedItemChanged);
        }

        public static readonly DependencyProperty SelectedDataItemProperty =
            DependencyProperty.Register("SelectedDataItem", typeof(object),
            typeof(ExtendedTreeView), new UIPropertyMetadata(null));

        private void OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (this.SelectedItem != null)
            {
                this.SetValue(ExtendedTreeView.SelectedDataItemProperty, this.SelectedItem);
            }
        }

        public object SelectedDataItem
        {
            get
            {
                return GetValue(SelectedDataItemProperty);
            }
            set
            {
                SetValue(SelectedDataItemProperty, value);
            }
        }
    }
}
