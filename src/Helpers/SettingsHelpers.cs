/*
 * Defines this cash register device's default settings and reads them back with fallbacks. Each
 * default is a property that builds a fresh setting object, and CreateDefault assembles them into
 * a new CashRegisterSettings. The extension getters find a stored setting by the default's Name,
 * and fall back to the default when it is absent or settings is null. DumpToString renders the
 * main fields as a framed text block.
 */
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.EfstaFr.Resources;
using System.Collections.Generic;
using System.Linq;

using System;

namespace Brarovo.Front.Api.EfstaFr.Helpers
{
    public static class SettingsHelpers
    {
        /// <summary>
        /// The Name "Port" is the key GetCustomSetting matches on; values are whole numbers from 0
        /// to 65535.
        /// </summary>
        private static DeviceNumberSetting DefaultPort => new DeviceNumberSetting
        {
            Name = "Port",
            Label = "Port",
            Value = DefaultPortNumber, 
            MaxValue = 65535,
            MinValue = 0,
            SettingKind = DeviceNumberSettingKind.Whole
        };

        /// <summary>
        /// nameof makes the stored key equal to the property name, so renaming the property would
        /// stop values stored under the old name from being found.
        /// </summary>
        private static DeviceBooleanSetting PrintFiscalReceipt => new DeviceBooleanSetting
        {
            Name = nameof(PrintFiscalReceipt),
            Value = true,
            Label = EfstaFrResources.PrintFiscalReceiptButtonActiveTitleText
        };

        private static DeviceBooleanSetting PrintReceiptPopup => new DeviceBooleanSetting
        {
            Name = nameof(PrintReceiptPopup),
            Value = true,
            Label = EfstaFrResources.PrintReceiptPopupDialogTitle
        };

        private static DeviceStringSetting DefaultHost => new DeviceStringSetting
        {
            Name = "Host",
            Label = "Host",
            Value = "localhost",
            MaxLength = 255
        };

        private static DeviceStringSetting DefaultSIRET => new DeviceStringSetting
        {
            Name = "SIRET",
            Label = EfstaFrResources.SIRET,
            Value = "",
            MaxLength = 255
        };

        /// <summary>
        /// A new list on each use, so changing one settings object's tax items leaves the default
        /// and other settings as they are.
        /// </summary>
        public static List<FiscalRegisterTaxItem> DefaultTaxItems => new List<FiscalRegisterTaxItem>
        {
            new FiscalRegisterTaxItem("A", true, false, 20.0m, "Normal 20%"),
            new FiscalRegisterTaxItem("B", true, false, 10.0m, "Intermédiare 10%"),
            new FiscalRegisterTaxItem("C", true, false, 5.5m, "Réduit 5.5%"),
            new FiscalRegisterTaxItem("D", true, false, 2.1m, "Super réduit 2.1%"),
            new FiscalRegisterTaxItem("E", true, false, 0m, "Zero 0%")
        };

        /// <summary>
        /// Each call builds new setting objects, so editing a Value in one settings object changes
        /// neither another device's settings nor the fallback that GetCustomSetting returns.
        /// </summary>
        public static CashRegisterSettings CreateDefault()
        {
            // Lookups go by Name, so the order of this list does not affect the getters.
            return new CashRegisterSettings
            {
                FactoryCode = "EFSTA [FR]",
                Description = "EFSTA [FR]",
                Settings = new List<DeviceSetting>
                {
                    DefaultHost,
                    DefaultPort,
                    DefaultSIRET,
                    PrintReceiptPopup,
                    PrintFiscalReceipt
                },
                FiscalRegisterTaxItems = DefaultTaxItems,
            };
        }
        public static string GetHost(this CashRegisterSettings settings)
        {
            return settings.GetCustomSetting(DefaultHost).Value;
        }

        /// <summary>
        /// Serves both as the Port setting's initial value and as the fallback when a stored port
        /// has no value.
        /// </summary>
        public const int DefaultPortNumber = 5618;

        public static int GetPort(this CashRegisterSettings settings)
        {
            // Value is nullable, so an empty stored value yields DefaultPortNumber (5618) before
            // the int cast.
            return (int)settings.GetCustomSetting(DefaultPort).Value.GetValueOrDefault(DefaultPortNumber);
        }

        public static bool NeedPrintReceiptPopup(this CashRegisterSettings settings)
        {
            return settings.GetCustomSetting(PrintReceiptPopup).Value;
        }

        public static string GetSIRET(this CashRegisterSettings settings)
        {
            return settings.GetCustomSetting(DefaultSIRET).Value;
        }
        public static bool NeedPrintFiscalReceipt(this CashRegisterSettings settings)
        {
            return settings.GetCustomSetting(PrintFiscalReceipt).Value;
        }

        /// <summary>
        /// Matches by Name only. A null settings short-circuits the whole chain to the default, two
        /// stored entries with the same name make SingleOrDefault throw, and an entry of another
        /// setting type under that name makes the cast throw.
        /// </summary>
        private static TSetting GetCustomSetting<TSetting>(this CashRegisterSettings settings, TSetting defaultSetting)
            where TSetting : DeviceSetting
        {
            var result = (TSetting)settings?.Settings.SingleOrDefault(x => x.Name == defaultSetting.Name);
            return result != null
                ? result
                : defaultSetting;
        }

        public static string DumpToString(this CashRegisterSettings settings)
        {
            // Each tax item after the first starts a new line, indented so it lines up under the
            // first one in the value column.
            var taxItemsList = string.Join(
                Environment.NewLine + "                     ",
                settings.FiscalRegisterTaxItems.Select(t => t.TaxId + ": " + t.TaxName));

            // Host and Port go through the same fallbacks as the getters, so unset values show
            // their defaults; labels are padded so all values start in one column.
            return Environment.NewLine +
                   "************************************************************" +
                   $"{Environment.NewLine}DeviceId             {settings.DeviceId}" +
                   Environment.NewLine +
                   "FactoryCode          " + settings.FactoryCode +
                   Environment.NewLine +
                   "FriendlyName         " + settings.FriendlyName +
                   $"{Environment.NewLine}Autorun              {settings.Autorun}" +
                   Environment.NewLine +
                   "Host                 " + settings.GetHost() +
                   $"{Environment.NewLine}Port                 {settings.GetPort()}" +
                   Environment.NewLine +
                   "TaxItems             " + taxItemsList +
                   Environment.NewLine +
                   "************************************************************";
        }
    }
}
