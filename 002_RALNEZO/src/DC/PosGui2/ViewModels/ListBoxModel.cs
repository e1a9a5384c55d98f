/*
 * View models for a list box and its items, each item carrying its own text, id and font size.
 */
using System.Collections.Generic;

namespace DC.PosGui2.ViewModels
{
    public class ListBoxModel : BaseModel
    {
        List<ListBoxItemModel> _items;
        int _selectedItemId;
        public ListBoxModel()
        {
            _items = new List<ListBoxItemModel>();
        }
        /// <summary>
        /// The setter notifies only when the whole list is replaced; adding to the existing list
        /// raises nothing from this class.
        /// </summary>
        public List<ListBoxItemModel> Items
        {
            get { return _items; }
            set
            {
                _items = value;
                OnPropertyChanged("Items");
            }
        }
        /// <summary>
        /// Stores the id without raising any change notification.
        /// </summary>
        public int SelectedItemId
        {
            get { return _selectedItemId; }
            set
            {
                if (value != _selectedItemId)
                {
                    _selectedItemId = value;
                }
            }
        }
    }
    public class ListBoxItemModel : BaseModel
    {
        string _text;
        public ListBoxItemModel(string text, double fontSize)
        {
            _text = text;
            FontSize = fontSize;
        }
        /// <summary>
        /// Returns Text so the item shows its text wherever it is turned into a string.
        /// </summary>
        public override string ToString()
        {
            return Text;
        }
        public int Id { get; set; }
        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                _text = value;
                OnPropertyChanged("Text");
            }
        }
    }
}
