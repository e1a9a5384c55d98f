namespace DC.Control.ViewModels
{
    /// <summary>
    /// DataContext of ServiceView; the view binds nothing of it, its controls are filled in code.
    /// </summary>
    public class ServiceViewModel
    {
    }
}
