// Stand-in for the host till program's plug-in API (the host is not rebuilt): devices, their
// settings, tasks and results, with only the members the plug-in and the stand-in host use.
using System;
using System.Collections.Generic;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.Data.Device
{
    public enum State
    {
        Stopped,
        Starting,
        Running
    }

    public interface ICashRegisterInfo
    {
        Guid Id { get; }
        string Name { get; }
        int Number { get; }
    }

    public sealed class CashRegisterInfo : ICashRegisterInfo
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public int Number { get; set; }
    }

    public sealed class DeviceInfo
    {
        public State State { get; set; }
        public string Comment { get; set; }
        public DeviceSettings Settings { get; set; }
    }
}

namespace Brarovo.Front.Api.Data.Device.Settings
{
    public abstract class DeviceSetting
    {
        public string Name { get; set; }
        public string Label { get; set; }
    }

    public sealed class DeviceStringSetting : DeviceSetting
    {
        public string Value { get; set; }
        public int MaxLength { get; set; }
    }

    public enum DeviceNumberSettingKind
    {
        Int,
        Decimal
    }

    public sealed class DeviceNumberSetting : DeviceSetting
    {
        public decimal? Value { get; set; }
        public decimal MinValue { get; set; }
        public decimal MaxValue { get; set; }
        public DeviceNumberSettingKind SettingKind { get; set; }
    }

    public sealed class DeviceBooleanSetting : DeviceSetting
    {
        public bool Value { get; set; }
    }

    public class DeviceSettings
    {
        public List<DeviceSetting> Settings { get; set; } = new List<DeviceSetting>();
        public bool Autorun { get; set; } = true;
    }

    public sealed class CashRegisterSettings : DeviceSettings
    {
        public string FactoryCode { get; set; }
        public string Description { get; set; }
        public List<FiscalRegisterTaxItem> FiscalRegisterTaxItems { get; set; }
    }

    public sealed class FiscalRegisterTaxItem
    {
        public FiscalRegisterTaxItem(string taxId, bool isEnabled, bool isDefault, decimal taxPercent, string name)
        {
            TaxId = taxId;
            IsEnabled = isEnabled;
            IsDefault = isDefault;
            TaxPercent = taxPercent;
            Name = name;
        }

        public string TaxId { get; }
        public bool IsEnabled { get; }
        public bool IsDefault { get; }
        public decimal TaxPercent { get; }
        public string Name { get; }
    }
}

namespace Brarovo.Front.Api.Data.Device.Tasks
{
    public sealed class ChequePayment
    {
        public string Name { get; set; }
        public decimal Sum { get; set; }
    }

    public sealed class ChequeSale
    {
        public string Name { get; set; }
        public decimal? Amount { get; set; }
        public decimal? Sum { get; set; }
    }

    public sealed class ChequeTask
    {
        public Guid OrderId { get; set; }
        public int OrderNumber { get; set; }
        public Guid CashierId { get; set; }
        public bool IsRefund { get; set; }
        public DateTime OperationTime { get; set; } = DateTime.Now;
        public List<Guid> PrepaymentIds { get; set; } = new List<Guid>();
        public List<ChequeSale> Sales { get; set; } = new List<ChequeSale>();
        public List<ChequePayment> CashPayments { get; set; } = new List<ChequePayment>();
        public List<ChequePayment> CardPayments { get; set; } = new List<ChequePayment>();
    }

    /// <summary>What the host knows of the cheque beyond the task; PastOrderId is the paid order a refund returns.</summary>
    public sealed class CashRegisterChequeExtensions
    {
        public Guid PastOrderId { get; set; }
    }

    public sealed class OpenSessionTask { }
    public sealed class PayInTask { public decimal Sum { get; set; } }
    public sealed class PayOutTask { public decimal Sum { get; set; } }
    public sealed class XReportTask { }
    public sealed class ZReportTask { }
    public sealed class PrintTextTask { }
    public sealed class DirectIoTask { }
    public sealed class CheckFfd12MarkingTask { }
    public sealed class BillTask { }
    public sealed class CustomerDisplayTextTask { }
    public sealed class GetCashRegisterStatusTask { }
    public sealed class Ffd11CorrectionTask { }
    public sealed class SupportedCommand { }
}

namespace Brarovo.Front.Api.Data.Device.Results
{
    public sealed class CashRegisterResult
    {
        public CashRegisterResult(decimal? cashSum, int? documentNumber, int? sessionNumber, string serialNumber, int? saleNumber,
            decimal? totalIncomeSum, decimal? totalReturnSum, string fiscalSign, string message, string warning, DateTime? operationTime)
        {
            CashSum = cashSum;
            DocumentNumber = documentNumber;
            SessionNumber = sessionNumber;
            SerialNumber = serialNumber;
            SaleNumber = saleNumber;
            Message = message;
        }

        public decimal? CashSum { get; }
        public int? DocumentNumber { get; set; }
        public int? SessionNumber { get; }
        public string SerialNumber { get; }
        public int? SaleNumber { get; set; }
        public string Message { get; }
    }

    public sealed class CashRegisterDriverParameters
    {
        public bool CanPrintText { get; set; }
        public bool CanPrintBarcode { get; set; }
        public bool CanPrintLogo { get; set; }
        public bool CanPrintQRCode { get; set; }
        public bool CanUseFontSizes { get; set; }
        public int Font0Width { get; set; }
        public int Font1Width { get; set; }
        public int Font2Width { get; set; }
        public bool IsCancellationSupported { get; set; }
        public bool ZeroCashOnClose { get; set; }
        public bool IsBillTaskSupported { get; set; }
        public bool PrintNonFiscalPrepayCheque { get; set; }
    }

    public sealed class CashRegisterStatus { }

    public sealed class QueryInfoResult
    {
        public QueryInfoResult(List<SupportedCommand> supportedCommands, bool canDoDirectIo)
        {
            SupportedCommands = supportedCommands;
            CanDoDirectIo = canDoDirectIo;
        }

        public List<SupportedCommand> SupportedCommands { get; }
        public bool CanDoDirectIo { get; }
    }

    public sealed class DirectIoResult { }
    public sealed class CheckFfd12MarkingResult { }
    public sealed class PostResult { }
    public sealed class BeforeDoChequeActionResult { }
}

namespace Brarovo.Front.Api.Devices
{
    public interface ICashRegisterFactory
    {
        string FactoryCode { get; }
        string Description { get; }
        DeviceSettings DefaultDeviceSettings { get; }
        ICashRegister Create(Guid deviceId, CashRegisterSettings settings);
    }

    public interface ICashRegister
    {
        Guid DeviceId { get; }
        string DeviceName { get; }
        void Setup(DeviceSettings newSettings);
        void Start();
        void Stop();
        void RemoveDevice();
        DeviceInfo GetDeviceInfo();
        CashRegisterResult DoOpenSession(OpenSessionTask task, IUser cashier, IViewManager viewManager = null);
        CashRegisterResult DoCheque(ChequeTask chequeTask, IViewManager viewManager, IOperationDataContext context, IOperationService operationService);
        CashRegisterResult DoPayIn(PayInTask task, IUser cashier, IViewManager viewManager = null);
        CashRegisterResult DoPayOut(PayOutTask task, IUser cashier, IViewManager viewManager = null);
        CashRegisterResult DoXReport(XReportTask task, IUser cashier, IViewManager viewManager = null);
        CashRegisterResult DoZReport(ICafeSession cafeSession, ZReportTask task, IUser cashier, IViewManager viewManager = null);
        CashRegisterResult GetCashRegisterData();
        CashRegisterDriverParameters GetCashRegisterDriverParameters();
        CashRegisterStatus GetCashRegisterStatus(GetCashRegisterStatusTask task);
        QueryInfoResult GetQueryInfo();
        void OpenDrawer(IUser cashier, IViewManager viewManager);
        bool IsDrawerOpened();
        CashRegisterResult PrintText(PrintTextTask task, IUser cashier, IViewManager viewManager = null);
        DirectIoResult DirectIo(DirectIoTask task, IUser cashier, IViewManager viewManager = null);
        CheckFfd12MarkingResult CheckFfd12Marking(CheckFfd12MarkingTask task);
        CashRegisterResult DoBillCheque(BillTask billTask, IViewManager viewManager);
        void CustomerDisplayIdle(TimeSpan timeToIdle);
        void CustomerDisplayText(CustomerDisplayTextTask task);
    }

    /// <summary>The host's context of one operation; the plug-in does not read it.</summary>
    public interface IOperationDataContext
    {
    }

    /// <summary>Hooks the host runs around each cash register operation.</summary>
    public interface IChequeTaskProcessor
    {
        bool IsPrimary { get; }
        BeforeDoChequeActionResult BeforeDoChequeAction(ChequeTask chequeTask, ICashRegisterInfo device, CashRegisterChequeExtensions chequeExtensions, IViewManager viewManager);
        void AfterDoChequeAction(ChequeTask chequeTask, PostResult result, ICashRegisterInfo device, IOperationService operationService, IViewManager viewManager);
        void BeforeOpenSession(ICashRegisterInfo device, IUser authUser, IViewManager viewManager);
        void AfterOpenSession(ICashRegisterInfo device, PostResult result, IViewManager viewManager);
        void BeforePayIn(ICashRegisterInfo device, decimal sumToPayIn, bool isCloseSession, IUser cashier, IViewManager viewManager);
        void AfterPayIn(ICashRegisterInfo device, decimal sum, PostResult result, IViewManager viewManager);
        void BeforePayOut(ICashRegisterInfo device, decimal availableSum, ref decimal sumToPayOut, bool isCloseSession, IUser cashier, IViewManager viewManager);
        void AfterPayOut(ICashRegisterInfo device, decimal sum, PostResult result, IViewManager viewManager);
        void BeforeXReport(ICashRegisterInfo device, IUser authUser, IViewManager viewManager);
        void AfterXReport(ICashRegisterInfo device, PostResult result, IViewManager viewManager);
        void BeforeZReport(ICashRegisterInfo device, decimal cashRest, IUser authUser, IViewManager viewManager);
        void AfterZReport(ICashRegisterInfo device, PostResult result, IUser authUser, IViewManager viewManager);
    }
}
