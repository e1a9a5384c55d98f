using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace DualConnector
{

	/// <summary>
	/// Hidden from COM, unlike ISAPacket, so plug-ins are loaded only as .NET types.
	/// </summary>
	[ComVisible(false)]
	public interface IPlugin
	{
        /// <summary>
		/// Имя плагина
		/// </summary>
        string PluginName { get; }

        /// <summary>
        /// Информативное сообщение описывающее плагин
        /// </summary>
        string PluginDescription { get; }

        /// <summary>
		/// Version плагина, в формате "*.*.*.*"
		/// </summary>
        string Version { get; }

        /// <summary>
		/// Ошибка
		/// </summary>
		string ErrorMsg { get; }


        /// <summary>
        /// метод инициализации вызывается каждый раз перед работой
        /// </summary>
        /// <param name="context">Контекст плагина</param>
        /// <returns></returns>
        bool Initialization(DualConnector.Models.PluginContext context);

        /// <summary>
        /// метод для создания формы конфигурации
        /// </summary>
        /// <returns></returns>
        Form GetConfigForm();

        /// <summary>
		/// Метод запуска из dc.exe
		/// </summary>
        void Execute();

        /// <summary>
		/// Метод для работы по com с кассой
		/// </summary>
		/// <param name="packet">Класс пакета данных</param>
        void Execute(ISAPacket packet);
	}
}
