using System;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.EfstaFr.Service.EfstServices;

namespace Brarovo.Front.Api.EfstaFr.Interfaces
{
    /// <summary>
    /// Настройки плагина
    /// </summary>
    internal interface IConfigService
    {
        /// <summary>
        /// Конфигурация
        /// </summary>
        Config Config { get; }

        /// <summary>
        /// Событие об изменении адреса
        /// <see cref="UpdateEfrAddress"/>
        /// </summary>
        event EventHandler<(string host, int port)> EfrAddressChanged;

        /// <summary>
        /// Обновить адрес Хост:Порт
        /// </summary>
        /// <param name="newHost">Новый хост</param>
        /// <param name="newPort">Новый порт</param>
        /// <param name="source">Источник изменения</param>
        void UpdateEfrAddress(string newHost, int newPort, string source = "cash register settings");

        /// <summary>
        /// Сохранить настройки
        /// </summary>
        Config Save(Config config);
    }
}
