/*
 * Catalogs the fixed audit events the plugin can report, each with a code, a title and a
 * description, stamped with the local time when the instance is built. The constructor is private,
 * so instances come only from the static properties. Each property is expression-bodied and builds
 * a new object on every read, so two reads give separate events with their own times. Several
 * events share a code and a title and differ only in their description.
 */
using System;
using Newtonsoft.Json;
using Brarovo.Front.Api.EfstaFr.Extension;
using Brarovo.Front.Api.EfstaFr.Resources;

namespace Brarovo.Front.Api.EfstaFr.Service.Project.EfstaFrProtocol
{
    internal sealed class AuditEvent
    {
        /// <summary>
        /// Rejects a null title or description with ArgumentNullException. Code is not checked, so
        /// any int is accepted.
        /// </summary>
        private AuditEvent(int code, string title, string description)
        {
            Code = code;
            Title = title ?? throw new ArgumentNullException(nameof(title));
            Description = description ?? throw new ArgumentNullException(nameof(description));
            // Fully qualified because the DateTime property hides the System type here. The stamp
            // is the moment this instance is built.
            DateTime = System.DateTime.Now.ToSortableString();
        }

        /// <summary>
        /// Code
        /// </summary>
        public int Code { get; }

        /// <summary>
        /// Title
        /// </summary>
        public string Title { get; }

        /// <summary>
        /// Description
        /// </summary>
        public string Description { get; }

        /// <summary>
        /// Datetime in Local format
        /// </summary>
        public string DateTime { get; }

        //Code,Title,Description
        // Descriptions with {0}, {1} or {2} are format templates; callers must supply that many
        // arguments through String.Format.
        public static AuditEvent PluginStarted => new AuditEvent(80, "Starting up the terminal, connecting, logging in", "EFSTA Plugin Started");
        public static AuditEvent PluginStopped => new AuditEvent(40, "Stopping the terminal, disconnecting, logging off", "EFSTA Plugin Stopped");

        /// <summary>
        /// The register and user start and stop events reuse codes 80 and 40 and the titles of the
        /// plugin pair; only the description tells them apart.
        /// </summary>
        public static AuditEvent CashRegisterStarted => new AuditEvent(80, "Starting up the terminal, connecting, logging in", "EFSTA Fiscal Register Started");
        public static AuditEvent CashRegisterStopped => new AuditEvent(40, "Stopping the terminal, disconnecting, logging off", "EFSTA Fiscal Register Stopped");

        /// <summary>
        /// The single {0} takes one argument: String.Format(UserLogon.Description, "cashier") gives
        /// "User cashier Logged In".
        /// </summary>
        public static AuditEvent UserLogon => new AuditEvent(80, "Starting up the terminal, connecting, logging in", "User {0} Logged In");
        public static AuditEvent UserLogout => new AuditEvent(40, "Stopping the terminal, disconnecting, logging off", "User {0} Logged Out");

        public static AuditEvent PrinterUnavailable => new AuditEvent(150, "Printer unavailable", "Printer is unavailable");

        /// <summary>
        /// Takes two arguments in order, the duplicate number and then the order number: with 2 and
        /// 15 it gives "Bill duplicate #2 printed for order #15".
        /// </summary>
        public static AuditEvent BillChequeDuplicate => new AuditEvent(155, "Duplicate of a note (bill)", "Bill duplicate #{0} printed for order #{1}");

        public static AuditEvent BillChequeCanceled => new AuditEvent(324, "Abandonment of a validated note (bill)", "Guest bill cancellation on order #{0} created on {1}");

        public static AuditEvent OrderDeleted => new AuditEvent(320, "Abandonment of a commercial sale (transaction) not yet recorded", "Order #{0} created on {1} deleted");

        /// <summary>
        /// Needs three arguments. The first two fill the text before "deleted", and the third is
        /// the order number.
        /// </summary>
        public static AuditEvent OrderItemDeleted => new AuditEvent(323, "Cancellation of an article line", "Item {0} {1} deleted from the order #{2}");

        public static AuditEvent CafeSessionClosed => new AuditEvent(170, "Treatment of cash register closure and balance", "Cash shift closure #{0} opened at {1}");

        /// <summary>
        /// The app and plugin version events share codes 250 and 255 and their titles. Only the
        /// description says whether the app or the plugin was installed.
        /// </summary>
        public static AuditEvent AppMajorVersionChanged => new AuditEvent(250, "Installation of a new major version of the software", "New app version installed {0}");

        public static AuditEvent AppMinorVersionChanged => new AuditEvent(255, "Installation of a new minor version of the software", "New app version installed {0}");

        public static AuditEvent PluginMajorVersionChanged => new AuditEvent(250, "Installation of a new major version of the software", "New plugin version installed {0}");

        public static AuditEvent PluginMinorVersionChanged => new AuditEvent(255, "Installation of a new minor version of the software", "New plugin version installed {0}");

        public static AuditEvent RestaurantPropertiesChanged => new AuditEvent(410, "Change of data regarding the identification of the taxable company or agent", "Store properties changed");

        /// <summary>
        /// ConnectionLost and ConnectionRestored carry different codes, 70 and 120, rather than one
        /// shared code.
        /// </summary>
        public static AuditEvent ConnectionLost => new AuditEvent(70, "Start of degraded mode (offline, ...)", "Connection to EFR service lost");

        public static AuditEvent ConnectionRestored => new AuditEvent(120, "End of degraded mode", "Connection to EFR service restored");

        /// <summary>
        /// SyncStarted and SyncEnded take no format arguments, so their descriptions can be used as
        /// they are.
        /// </summary>
        public static AuditEvent SyncStarted => new AuditEvent(123, "Forced data forwarding to the central system", "Start sending data queue to EFR after reconnection");

        public static AuditEvent SyncEnded => new AuditEvent(125, "Centralization of data after the end of the downgraded mode", "All data synced with EFR after reconnection");
    }
}
