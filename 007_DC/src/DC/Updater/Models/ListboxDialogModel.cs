using System.Collections.Generic;
using DC.Updater.ViewModels;

namespace DC.Updater.Models
{
    /// <summary>
    /// Items of ListboxDialogView and the one chosen.
    /// </summary>
    public class ListboxDialogModel : ViewModelBase
    {
        public List<string> Items { get; set; } = new List<string>();

        public string SelectedItem { get; set; }
    }
}
