using System;
using System.Threading;
using System.Windows;

namespace DC.PosGui2
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private Mutex runningMutex;
        
        protected override void OnStartup(StartupEventArgs e)
        {
            // Попытка создать мьютекс
            bool result;
            // A named mutex owned by the first instance. It is kept in a field so that it lives as
            // long as the application.
            runningMutex = new Mutex(true, "TestGUI DualConnector Mutex", out result);

            // Он уже есть?
            if (!result)
            {
                // Да. Показать сообещния и выйти.
                MessageBox.Show("Приложение уже запущено!\nСмотрите иконку в Tray!", "Внимание!!!", MessageBoxButton.OK, MessageBoxImage.Stop);
                // StartupUri is not set on this path, so no window opens before shutdown.
                Application.Current.Shutdown();
            }
            else
            {
                // Нет. показать окно и запустить приложение
                this.StartupUri = new Uri("MainWindow.xaml", UriKind.Relative);
                base.OnStartup(e);
            }
            
        }

    }
}
