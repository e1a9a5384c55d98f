/*
 * Window whose bindings read a ListboxDialogModel that the caller supplies through SetModel, which
 * also keeps the model in a field.
 */
using System.Windows;
using DC.Updater.Models;

namespace DC.Updater
{
    /// <summary>
    /// ListboxDialogView.xaml 的交互逻辑
    /// </summary>
    public partial class ListboxDialogView : Window
    {
        private ListboxDialogModel _model;
        public ListboxDialogView()
        {
            InitializeComponent();
        }
        
        internal void SetModel(ListboxDialogModel model)
        {
            DataContext = _model = model;
        }
    }
}
