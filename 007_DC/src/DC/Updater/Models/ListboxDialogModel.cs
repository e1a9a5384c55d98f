using DC.Updater.ViewModels;

namespace DC.Updater.Models
{
    /// <summary>
    /// Model of ListboxDialogView, which nothing creates.
    /// </summary>
    public class ListboxDialogModel : ViewModelBase
    {
    }
}
