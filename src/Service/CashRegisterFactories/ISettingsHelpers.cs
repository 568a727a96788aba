using System;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Settings;

namespace Brarovo.Front.Api.EfstaFr.Service.CashRegisterFactories
{
    /// <summary>
    /// Настройки устройства
    /// </summary>
    internal interface ISettingsHelpers
    {
        /// <summary>
        /// Устройства id из реестра
        /// </summary>
        Guid DeviceId { get; }

        /// <summary>
        /// Устройства настройки из реестра
        /// </summary>
        DeviceSettings DeviceSettings { get; }

        /// <summary>
        /// IP-адрес EFR
        /// </summary>
        DeviceStringSetting Host { get; }

        /// <summary>
        /// Порт EFR
        /// </summary>
        DeviceNumberSetting Port { get; }

        /// <summary>
        /// Печатать фискальный чек
        /// </summary>
        DeviceBooleanSetting PrintFiscalReceipt { get; }

        /// <summary>
        /// Печатать нефиксальный чек
        /// </summary>
        DeviceBooleanSetting PrintReceiptPopup { get; }

        /// <summary>
        /// СИРЕТ
        /// </summary>
        DeviceStringSetting SIRET { get; }

        /// <summary>
        /// Обновляет устройства настройки в реестре
        /// <seealso cref="DeviceSettings"/>
        /// </summary>
        /// <param name="settings">Устройства настройки</param>
        void Update(DeviceSettings settings);

        /// <summary>
        /// Обновляет устройства id в реестре
        /// <seealso cref="DeviceId"/>
        /// </summary>
        /// <param name="newDeviceId">Устройства id</param>
        void UpdateDeviceId(Guid newDeviceId);
    }
}
