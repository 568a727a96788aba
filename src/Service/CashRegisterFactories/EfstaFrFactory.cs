/*
 * Builds cash register objects for the device type registered under "EFSTA [FR]". The factory
 * keeps the service provider and settings helper it was given. Each Create call pushes the device
 * id and settings into that shared helper, then returns a new register built from the same values.
 */
using System;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.EfstaFr.Service.CashRegister;
using Brarovo.Front.Api.EfstaFr.Interfaces;

namespace Brarovo.Front.Api.EfstaFr.Service.CashRegisterFactories
{
    internal sealed class EfstaFrFactory : ICashRegisterFactory
    {
        private ISettingsHelpers _settingsHelpers;
        /// <summary>
        /// Serves as both FactoryCode and Description.
        /// </summary>
        public const string CodeName = "EFSTA [FR]";
        public DeviceSettings DefaultDeviceSettings { get; }

        public EfstaFrFactory(IServiceProvider serviceProvider, ISettingsHelpers settingsHelpers)
        {
            _settingsHelpers = settingsHelpers;
            _serviceProvider = serviceProvider;
            // Defaults come from the static SettingsHelpers.CreateDefault, not from the injected
            // helper.
            DefaultDeviceSettings = SettingsHelpers.CreateDefault();
        }

        private readonly IServiceProvider _serviceProvider;

        public string FactoryCode
        {
            get { return CodeName; }
        }

        public string Description
        {
            get { return CodeName; }
        }

        public ICashRegister Create(Guid deviceId, CashRegisterSettings settings)
        {
            // Null settings fail here, before the helper is touched.
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }
            // The device id is written before the settings, and both are written before the
            // register is constructed; every Create call on this factory shares the same helper
            // instance.
            _settingsHelpers.UpdateDeviceId(deviceId);
            _settingsHelpers.Update(settings);
            return new EfstaFrCashRegister(deviceId, settings, _serviceProvider);
        }
    }
}
