/*
 * Holds the current device settings for the fiscal cash register and exposes each named setting as
 * a typed property. The constructor installs defaults, which CreateDefault builds by reflecting
 * over this class's private static setting fields. Update then replaces the whole settings object,
 * and UpdateDeviceId keeps the device id separately. Every property reads through GetSetting on
 * each access, so it always reflects the latest Update.
 */
using System;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Settings;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Brarovo.Front.Api.EfstaFr.Extension;

using Brarovo.Front.Api.EfstaFr.Service.CashRegisterFactories;
using Brarovo.Front.Api.EfstaFr.Resources;

namespace Brarovo.Front.Api.EfstaFr.Interfaces
{
    class SettingsHelpers : ISettingsHelpers
    {
        private readonly IPluginContextWrapper _pluginContextWrapper;

        public SettingsHelpers(IPluginContextWrapper pluginContextWrapper)
        {
            _pluginContextWrapper = pluginContextWrapper;
            // Defaults are installed at once so the property getters work before any Update call.
            DeviceSettings = CreateDefault();
        }

        public DeviceSettings DeviceSettings { get; private set; }

        /// <summary>
        /// GetFields with Static and NonPublic picks up every private static field, currently the
        /// five Default* settings, and casts each one to DeviceSetting. The public DefaultTaxItems
        /// and the const DefaultPortNumber are not picked up. Adding a private static field of
        /// another type would make this cast throw. Reflection gives no fixed field order, so do
        /// not rely on the list order.
        /// </summary>
        internal static CashRegisterSettings CreateDefault()
        {
            return new CashRegisterSettings
            {
                FactoryCode = EfstaFrFactory.CodeName,
                Description = EfstaFrFactory.CodeName,
                Settings = new List<DeviceSetting>(typeof(SettingsHelpers)
                    .GetFields(BindingFlags.Static | BindingFlags.NonPublic)
                    .Select(info => (DeviceSetting)info.GetValue(null))),
                FiscalRegisterTaxItems = DefaultTaxItems
            };
        }

        public void Update(DeviceSettings settings)
        {
            _pluginContextWrapper.Log.StartMethod("settings is", settings);
            // The whole object is replaced, not merged, so a setting missing from the new object
            // makes its property return null.
            DeviceSettings = settings;
            _pluginContextWrapper.Log.FinishMethod();
        }

        public Guid DeviceId { get; private set; }
        public void UpdateDeviceId(Guid newDeviceId)
        {
            _pluginContextWrapper.Log.StartMethod("newDeviceId is", newDeviceId);
            DeviceId = newDeviceId;
            _pluginContextWrapper.Log.FinishMethod();
        }

        public DeviceNumberSetting Port => GetSetting<DeviceNumberSetting>(nameof(Port));
        public DeviceBooleanSetting PrintFiscalReceipt => GetSetting<DeviceBooleanSetting>(nameof(PrintFiscalReceipt));
        public DeviceBooleanSetting PrintReceiptPopup => GetSetting<DeviceBooleanSetting>(nameof(PrintReceiptPopup));
        public DeviceStringSetting Host => GetSetting<DeviceStringSetting>(nameof(Host));
        public DeviceStringSetting SIRET => GetSetting<DeviceStringSetting>(nameof(SIRET));

        #region Defaults

        public const int DefaultPortNumber = 5618;
        /// <summary>
        /// Its Name must match the Port property name, because GetSetting finds settings by name;
        /// this holds for every default.
        /// </summary>
        private static readonly DeviceNumberSetting DefaultPort = new DeviceNumberSetting
        {
            Name = nameof(Port),
            Label = nameof(Port),
            Value = DefaultPortNumber,
            MaxValue = 65535,
            MinValue = 0,
            SettingKind = DeviceNumberSettingKind.Int
        };

        #region Print Settings 

        private static readonly DeviceBooleanSetting DefaultPrintFiscalReceipt = new DeviceBooleanSetting {
                Name = nameof(PrintFiscalReceipt),
                Value = true,
                Label = EfstaFrResources.PrintFiscalReceiptButtonActiveTitleText
            };
        private static readonly DeviceBooleanSetting DefaultPrintReceiptPopup = new DeviceBooleanSetting {
                Name = nameof(PrintReceiptPopup),
                Value = true,
                Label = EfstaFrResources.PrintReceiptPopupDialogTitle
            };
        #endregion

        private static readonly DeviceStringSetting DefaultHost = new DeviceStringSetting
        {
            Name = nameof(Host),
            Label = nameof(Host),
            Value = "localhost",
            MaxLength = 255,
        };
        private static readonly DeviceStringSetting DefaultSIRET = new DeviceStringSetting
        {
            Name = nameof(SIRET),
            Label = EfstaFrResources.SIRET,
            Value = "",
            MaxLength = 255,
        };
        /// <summary>
        /// Five tax items with codes A to E and rates of 20, 10, 5.5, 2.1 and 0 percent; the
        /// capacity of 5 matches this count.
        /// </summary>
        public static readonly List<FiscalRegisterTaxItem> DefaultTaxItems = new List<FiscalRegisterTaxItem>(5)
        {
            new FiscalRegisterTaxItem("A",true,false,20,"Normal 20%"),
            new FiscalRegisterTaxItem("B",true,false,10,"Intermédiare 10%"),
            new FiscalRegisterTaxItem("C",true,false,5.5m,"Réduit 5.5%"),
            new FiscalRegisterTaxItem("D",true,false,2.1m,"Super réduit 2.1%"),
            new FiscalRegisterTaxItem("E",true,false,0m,"Zero 0%"),
        };

        #endregion

        /// <summary>
        /// Returns null when no setting has the name. If the name matches a setting of another
        /// type, the cast throws InvalidCastException.
        /// </summary>
        private T GetSetting<T>(string name) where T : DeviceSetting
        {
            return (T)DeviceSettings.Settings.FirstOrDefault(setting => setting.Name == name);
        }


    }
}
