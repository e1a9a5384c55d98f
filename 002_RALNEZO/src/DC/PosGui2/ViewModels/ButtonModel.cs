/*
 * View model for a button: its caption text and the dialog result it stands for.
 */
using System.Windows.Controls;
using DC.PosGui2.Enums;

namespace DC.PosGui2.ViewModels
{
    public class ButtonModel : BaseModel
    {
        string _text;
        
        /// <summary>
        /// Raises no change notification, unlike Text.
        /// </summary>
        public DialogResults Result { get; set; }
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
