using System;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.EfstaFr;
using Brarovo.Front.Api.EfstaFr.CashRegister;
using Brarovo.Front.Api.EfstaFr.Helpers;

namespace Brarovo.Front.Api.EfstaFr
{
  /// <summary>
  /// Registers the French fiscal cash register; CodeName is used both as the factory code and as
  /// its description.
  /// </summary>
  public sealed class EfstaFrFactory : ICashRegisterFactory
  {
    public const string CodeName = "EFSTA [FR]";

    /// <summary>
    /// Factory name. The unique string (ASCII only) identifier of the device, that user will see in device configuration.
    /// Example: MyManufacturer ECR-1
    /// </summary>
    public string FactoryCode => CodeName;

    /// <summary>
    /// Human-readable factory description
    /// </summary>
    public string Description => CodeName;

    /// <summary>
    /// Creates a device with specified <paramref name="deviceId"/> and <paramref name="settings"/>
    /// </summary>
    public ICashRegister Create(Guid deviceId, CashRegisterSettings settings)
    {
      // Fails early on missing settings, before anything is logged or a device is constructed.
      if (settings == null) throw new ArgumentNullException(nameof (settings));
      
      Helpers.Log.Info(nameof (EfstaFrFactory) + ".Create");

      return new EfstaFrCashRegister(deviceId, settings);
    }

    /// <summary>
    /// Built once per factory instance and then shared for every later read of the property.
    /// </summary>
    public DeviceSettings DefaultDeviceSettings { get; } = SettingsHelpers.CreateDefault();
  }
}
