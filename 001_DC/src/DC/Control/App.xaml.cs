using System.Windows;

namespace DC.Control
{
    public partial class App : Application
    {
    }
}
