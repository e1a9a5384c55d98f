/*
 * Finds an installed Windows service by name, once per process, and restarts it on request.
 * GetServiceManager creates the single instance on first use, and its constructor does the lookup.
 * Check reports whether a service was found. Reboot brings the service back to Running from its
 * current state, but only when the process runs as administrator. Otherwise, or when a step
 * throws, it tells the user through a WPF message box.
 */
using System;
namespace DC.Shared.Infrastructure
{
    using System.Linq;
    
    using System.Security.Principal;
    using System.ServiceProcess;
    using System.Windows;
    
    public class ServiceManager
    {
        /// <summary>
        /// Created on the first GetServiceManager call and reused afterwards, so a service
        /// installed after that call is not seen.
        /// </summary>
        private static ServiceManager manager;
        private ServiceController service;

        /// <summary>
        /// Обращение к класу
        /// </summary>
        /// <returns></returns>
        public static ServiceManager GetServiceManager()
        {
            if (manager == null)
            {
                manager = new ServiceManager();
            }
            return manager;
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        private ServiceManager()
        {
            // Keeps the first service whose name contains "DCService" (case-sensitive), in the
            // order GetServices returns them. If none matches, service stays null.
            foreach (ServiceController scTemp in ServiceController.GetServices())
            {
                if (scTemp.ServiceName.Contains("DCService"))
                {
                  service  = scTemp;
                  return;
                }
            }
        }

        /// <summary>
        /// Проверка наличия подключения к сервису
        /// </summary>
        /// <returns></returns>
        public bool Check()
        {
            // False means no matching service was found when the instance was created.
            if (service == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Перезагрузка сервиса
        /// </summary>
        public void Reboot()
        {
            if (service != null)
            {
                try
                {
                    if (IsRunAsAdmin())
                    {
                        // The status is read anew, as the service may have changed since.
                        service.Refresh();
                        // Every handled state ends with the service Running, stopping it first
                        // where needed. Paused and the other pending states take no action.
                        // WaitForStatus has no timeout here and blocks until the state is reached.
                        switch (service.Status)
                        {
                            case ServiceControllerStatus.Stopped:
                                service.Start();
                                service.WaitForStatus(ServiceControllerStatus.Running);
                                break;

                            // A service that is starting is first allowed to finish, so that it
                            // can then be stopped and started again.
                            case ServiceControllerStatus.StartPending:
                                service.WaitForStatus(ServiceControllerStatus.Running);
                                service.Stop();
                                service.WaitForStatus(ServiceControllerStatus.Stopped);
                                service.Start();
                                service.WaitForStatus(ServiceControllerStatus.Running);
                                break;

                            case ServiceControllerStatus.StopPending:
                                service.WaitForStatus(ServiceControllerStatus.Stopped);
                                service.Start();
                                service.WaitForStatus(ServiceControllerStatus.Running);
                                break;

                            case ServiceControllerStatus.Running:
                                service.Stop();
                                service.WaitForStatus(ServiceControllerStatus.Stopped);
                                service.Start();
                                service.WaitForStatus(ServiceControllerStatus.Running);
                                break;
                        }
                    }
                    else
                    {
                        // Without administrator rights nothing is changed; the user is only told
                        // that a restart is needed.
                        MessageBox.Show(
                            "Для применения настроек требуется перезапуск сервиса DC Service. Либо запустить приложение с правами администратора.",
                            "Внимание!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
                catch (Exception exception)
                {
                    // Any exception from the service calls is shown to the user rather than
                    // rethrown.
                    MessageBox.Show(exception.Message,"ERROR",MessageBoxButton.OK,MessageBoxImage.Error);
                }
            }
        }

        internal static bool IsRunAsAdmin()
        {
            var id = WindowsIdentity.GetCurrent();
            // Checks the current process identity for the built-in Administrators role.
            return new WindowsPrincipal(id).IsInRole(WindowsBuiltInRole.Administrator);
        }
    }
}
