namespace Brarovo.Front.Api.EfstaFr.Resources {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class EfstaFrResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal EfstaFrResources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Brarovo.Front.Api.EfstaFr.Resources.EfstaFrResources", typeof(EfstaFrResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string AboutWindowCloseButtonText {
            get {
                return ResourceManager.GetString("AboutWindowCloseButtonText", resourceCulture);
            }
        }
        
        public static string AppVersion {
            get {
                return ResourceManager.GetString("AppVersion", resourceCulture);
            }
        }
        
        public static string CafeSessionIsClosedError {
            get {
                return ResourceManager.GetString("CafeSessionIsClosedError", resourceCulture);
            }
        }
        
        public static string CashRegisterName {
            get {
                return ResourceManager.GetString("CashRegisterName", resourceCulture);
            }
        }
        
        public static string CertificationDetails {
            get {
                return ResourceManager.GetString("CertificationDetails", resourceCulture);
            }
        }
        
        public static string CheckPrinterSettings {
            get {
                return ResourceManager.GetString("CheckPrinterSettings", resourceCulture);
            }
        }
        
        public static string CopiesCount {
            get {
                return ResourceManager.GetString("CopiesCount", resourceCulture);
            }
        }
        
        public static string Delivery {
            get {
                return ResourceManager.GetString("Delivery", resourceCulture);
            }
        }
        
        public static string DeveloperLicenseIsNotSupported {
            get {
                return ResourceManager.GetString("DeveloperLicenseIsNotSupported", resourceCulture);
            }
        }
        
        public static string DeviceNotInitedError {
            get {
                return ResourceManager.GetString("DeviceNotInitedError", resourceCulture);
            }
        }
        
        public static string Discount {
            get {
                return ResourceManager.GetString("Discount", resourceCulture);
            }
        }
        
        public static string DuplicateBillCanceled {
            get {
                return ResourceManager.GetString("DuplicateBillCanceled", resourceCulture);
            }
        }
        
        public static string EfrCertificat {
            get {
                return ResourceManager.GetString("EfrCertificat", resourceCulture);
            }
        }
        
        public static string EfrDataExchangeError {
            get {
                return ResourceManager.GetString("EfrDataExchangeError", resourceCulture);
            }
        }
        
        public static string EfrUnavailable {
            get {
                return ResourceManager.GetString("EfrUnavailable", resourceCulture);
            }
        }
        
        public static string EfrVersion {
            get {
                return ResourceManager.GetString("EfrVersion", resourceCulture);
            }
        }
        
        public static string Increase {
            get {
                return ResourceManager.GetString("Increase", resourceCulture);
            }
        }
        
        public static string InputDuplicateBillReasonCancellationConfirmation {
            get {
                return ResourceManager.GetString("InputDuplicateBillReasonCancellationConfirmation", resourceCulture);
            }
        }
        
        public static string InputDuplicateBillReasonTitleFormat {
            get {
                return ResourceManager.GetString("InputDuplicateBillReasonTitleFormat", resourceCulture);
            }
        }
        
        public static string InputPaymentReturnReasonCancellationConfirmation {
            get {
                return ResourceManager.GetString("InputPaymentReturnReasonCancellationConfirmation", resourceCulture);
            }
        }
        
        public static string InputPaymentReturnReasonTitleFormat {
            get {
                return ResourceManager.GetString("InputPaymentReturnReasonTitleFormat", resourceCulture);
            }
        }
        
        public static string NoDataAvailable {
            get {
                return ResourceManager.GetString("NoDataAvailable", resourceCulture);
            }
        }
        
        public static string Order {
            get {
                return ResourceManager.GetString("Order", resourceCulture);
            }
        }
        
        public static string PaymentReturnCanceled {
            get {
                return ResourceManager.GetString("PaymentReturnCanceled", resourceCulture);
            }
        }
        
        public static string PluginFailedToStart {
            get {
                return ResourceManager.GetString("PluginFailedToStart", resourceCulture);
            }
        }
        
        public static string PluginStartedSuccessfully {
            get {
                return ResourceManager.GetString("PluginStartedSuccessfully", resourceCulture);
            }
        }
        
        public static string PluginVersion {
            get {
                return ResourceManager.GetString("PluginVersion", resourceCulture);
            }
        }
        
        public static string PositionLinesCount {
            get {
                return ResourceManager.GetString("PositionLinesCount", resourceCulture);
            }
        }
        
        public static string PrintDialogMessage {
            get {
                return ResourceManager.GetString("PrintDialogMessage", resourceCulture);
            }
        }
        
        public static string PrintFiscalCheque {
            get {
                return ResourceManager.GetString("PrintFiscalCheque", resourceCulture);
            }
        }
        
        public static string PrintFiscalReceiptButtonActiveTitleText {
            get {
                return ResourceManager.GetString("PrintFiscalReceiptButtonActiveTitleText", resourceCulture);
            }
        }
        
        public static string PrintReceiptPopupDialogTitle {
            get {
                return ResourceManager.GetString("PrintReceiptPopupDialogTitle", resourceCulture);
            }
        }
        
        public static string PrintStatus {
            get {
                return ResourceManager.GetString("PrintStatus", resourceCulture);
            }
        }
        
        public static string ReceiptNotPrinted {
            get {
                return ResourceManager.GetString("ReceiptNotPrinted", resourceCulture);
            }
        }
        
        public static string ReceiptPrintedSuccessfully {
            get {
                return ResourceManager.GetString("ReceiptPrintedSuccessfully", resourceCulture);
            }
        }
        
        public static string SIRET {
            get {
                return ResourceManager.GetString("SIRET", resourceCulture);
            }
        }
        
        public static string StatusRunning {
            get {
                return ResourceManager.GetString("StatusRunning", resourceCulture);
            }
        }
        
        public static string StatusStarting {
            get {
                return ResourceManager.GetString("StatusStarting", resourceCulture);
            }
        }
        
        public static string StatusStopped {
            get {
                return ResourceManager.GetString("StatusStopped", resourceCulture);
            }
        }
        
        public static string Table {
            get {
                return ResourceManager.GetString("Table", resourceCulture);
            }
        }
        
        public static string TooLongCafeSessionErrorFormat {
            get {
                return ResourceManager.GetString("TooLongCafeSessionErrorFormat", resourceCulture);
            }
        }
        
        public static string TotalDiscount {
            get {
                return ResourceManager.GetString("TotalDiscount", resourceCulture);
            }
        }
        
        public static string TotalIncrease {
            get {
                return ResourceManager.GetString("TotalIncrease", resourceCulture);
            }
        }
        
        public static string TotalWithoutTax {
            get {
                return ResourceManager.GetString("TotalWithoutTax", resourceCulture);
            }
        }
        
        public static string TryAgain {
            get {
                return ResourceManager.GetString("TryAgain", resourceCulture);
            }
        }
        
        public static string UnexpectedErrorOccurred {
            get {
                return ResourceManager.GetString("UnexpectedErrorOccurred", resourceCulture);
            }
        }
        
        public static string UnknownTaxRateFormat {
            get {
                return ResourceManager.GetString("UnknownTaxRateFormat", resourceCulture);
            }
        }
        
        public static string WarningTitle {
            get {
                return ResourceManager.GetString("WarningTitle", resourceCulture);
            }
        }
    }
}
