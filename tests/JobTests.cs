/*
 * Runs each host entry point of the plug-in against one Till that all tests in the "Till"
 * collection share; xUnit does not run tests of one collection in parallel. A test acts through
 * the host and then checks the results in three places: lines in the EFR log (WaitForEfr,
 * EfrCount), the markup of the last printed document, and the plug-in's local Storage. Answers for
 * the host's prompts are queued in ViewManager.Answers before the action that asks for them. Since
 * the till, its log and its settings outlive each test, counts are taken as differences from a
 * count read first. A test that changes settings, culture or the open shift puts them back at its
 * end.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Print;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.EfstaFr.LocalStorage;
using Brarovo.Front.Api.Exceptions;
using Xunit;
using static Tests.Till;

namespace Tests
{
    /// <summary>One test a job of the plug-in, each from where the host starts it.</summary>
    [Collection("Till")]
    public class JobTests
    {
        private readonly Till _till;

        public JobTests(Till till) => _till = till;

        /// <summary>
        /// Serializes the markup of the most recent printed document; Last() throws if nothing has
        /// been printed yet.
        /// </summary>
        private string LastPrinted => _till.Host.Printed.Last().Document.Markup.ToString();

        /// <summary>
        /// Sells two units at the given price, paid with 50 in cash, so the defaults give 2 × 18.5
        /// = 37.00. The tests that refund such an order expect minus twice the price, as -48.00 for
        /// 24.
        /// </summary>
        private Order PaidOrder(string product = "Steak frites", decimal price = 18.5m)
        {
            var order = _till.NewOrder(new[] { Product(product, 2, price, 10) }, ("Cash", 50));
            // Queued before DoCheque so that the prompt the cheque raises finds its answer
            // waiting.
            _till.Host.ViewManager.Answers.Enqueue("ok");
            _till.Host.DoCheque(_till.CashRegister, order);
            return order;
        }

        [Fact]
        public void PluginStartAuditsAndConfiguresEfr()
        {
            Assert.Contains(_till.Host.Messages, m => m.Contains("started"));
            // WaitForEfr waits for a log line that contains the text and returns that line, so
            // each call here needs its audit to have been sent at start-up.
            _till.WaitForEfr("Audit 250: New plugin version installed 8.9.15.19662");
            _till.WaitForEfr("Audit 80: EFSTA Plugin Started");
            _till.WaitForEfr("POST /cfg");
            Assert.Contains(_till.Host.PluginsMenuButtons, b => b.Caption == "Certification details");
        }

        [Fact]
        public void FactoryMakesRegistersThatStartAndStop()
        {
            var factory = _till.Host.CashRegisterFactories.Single();
            Assert.Equal("EFSTA [FR]", factory.FactoryCode);
            var settings = _till.Settings(("Host", "localhost"), ("Port", _till.EfrPort), ("SIRET", "12345678900012"));
            // With Autorun off the new register is created stopped, which makes the first State
            // assertion meaningful before Start.
            settings.Autorun = false;
            var register = _till.Host.CreateCashRegister(factory.FactoryCode, new CashRegisterInfo { Id = Guid.NewGuid(), Name = "Second" }, settings);
            Assert.Equal(State.Stopped, register.GetDeviceInfo().State);
            register.Start();
            Assert.Equal(State.Running, register.GetDeviceInfo().State);
            register.RemoveDevice();
            Assert.Equal(State.Stopped, register.GetDeviceInfo().State);
            // Once the device is removed, the register refuses work, and the EFR log records the
            // stop.
            Assert.Throws<DeviceException>(() => register.DoOpenSession(new OpenSessionTask(), _till.Host.CurrentUser));
            Assert.True(_till.EfrCount("EFSTA Fiscal Register Stopped") > 0);
        }

        [Fact]
        public void OpenShiftIsRegistered()
        {
            // Counted before and after, so opening a shift must add exactly one Info line,
            // whatever earlier tests logged.
            var before = _till.EfrCount(" Info ");
            _till.Host.OpenShift(_till.CashRegister);
            Assert.Equal(before + 1, _till.EfrCount(" Info "));
        }

        [Fact]
        public void SaleIsRegisteredStoredAndPrinted()
        {
            var order = _till.NewOrder(new IOrderRootItem[]
            {
                Product("Steak frites", 2, 18.5m, 10, Modifier("Sauce poivre", 2, 1.5m, 10)),
                new CompoundItem
                {
                    Template = new CompoundItemTemplate { Name = "Pizza moitié-moitié" },
                    PrimaryComponent = new CompoundItemComponent { Product = new Brarovo.Front.Api.Data.Assortment.Product { Name = "Margherita" }, Price = 12, Cost = 6, TaxPercent = 10 },
                    SecondaryComponent = new CompoundItemComponent { Product = new Brarovo.Front.Api.Data.Assortment.Product { Name = "Reine" }, Price = 14, Cost = 7, TaxPercent = 10 },
                },
                new ServiceItem { Service = new Brarovo.Front.Api.Data.Assortment.Product { Name = "Couvert" }, Cost = 2, TaxPercent = 20 },
            }, ("Cash", 70));
            order.AppliedDiscounts.Add(new DiscountItem { DiscountSum = 5 });
            _till.Host.ViewManager.Answers.Enqueue("ok");

            // The returned document number is part of the EFR line that is awaited, which ties the
            // registered sale to this cheque and its 50.00 total.
            var result = _till.Host.DoCheque(_till.CashRegister, order);

            var line = _till.WaitForEfr($"DN {result.DocumentNumber} T 50.00");
            Assert.Contains("Sale", line);
            // A stored payment transaction is what the refund tests later expect to be removed.
            Assert.NotNull(new Storage().TryGetPaymentTransaction(order.Id));
            var receipt = LastPrinted;
            Assert.Contains("TICKET DE VENTE", receipt);
            Assert.Contains("<ct>Reine</ct>", receipt);
            Assert.Contains("<ct>-5.00</ct>", receipt);
            Assert.Contains("<ct>50.00</ct>", receipt); // the cash less 20.00 change
        }

        [Fact]
        public void RefundVoidsTheStoredSaleAfterTheReasonPrompt()
        {
            var order = PaidOrder("Entrecôte", 24);
            // Answers are dequeued first in, first out, so their order must match the order in
            // which the refund asks, including the empty first answer and the reason text.
            foreach (var answer in new[] { "", "yes", "Wrong dish", "ok" })
                _till.Host.ViewManager.Answers.Enqueue(answer);

            _till.Host.DoCheque(_till.CashRegister, order, isRefund: true);

            _till.WaitForEfr("Void TL 75 TT Till1");
            Assert.Null(new Storage().TryGetPaymentTransaction(order.Id));
            // Minus the two units at 24.
            Assert.Contains("<ct>-48.00</ct>", LastPrinted);
        }

        [Fact]
        public void XAndZReportsArePrintedAndZClosesTheShift()
        {
            _till.Host.XReport(_till.CashRegister);
            Assert.Contains("X_REPORT", LastPrinted);
            // Read before the Z report closes the shift, so that its number can be matched in the
            // closure audit.
            var session = _till.Host.CafeSessions[_till.CashRegister.DeviceId];

            _till.Host.ZReport(_till.CashRegister);

            Assert.Contains("Z_REPORT", LastPrinted);
            _till.WaitForEfr($"Audit 170: Cash shift closure #{session.Number}");
            var closings = _till.EfrCount("Closing");
            // A second Z report with no open shift throws, and the Closing count taken just before
            // shows nothing was closed.
            Assert.Throws<DeviceException>(() => _till.CashRegister.DoZReport(null, new ZReportTask(), _till.Host.CurrentUser));
            Assert.Equal(closings, _till.EfrCount("Closing")); // no open shift: nothing is closed
            // Reopens a shift so that later tests on the shared till find one open.
            _till.Host.OpenShift(_till.CashRegister);
        }

        [Fact]
        public void DrawerPayInOutAndDriverQueries()
        {
            _till.CashRegister.OpenDrawer(_till.Host.CurrentUser, _till.Host.ViewManager);
            // Opening the drawer prints a bare pulse document.
            Assert.Equal("<pulse />", LastPrinted);
            // Pay-ins and pay-outs give a result with no document number.
            Assert.Null(_till.Host.PayIn(_till.CashRegister, 50).DocumentNumber);
            Assert.Null(_till.Host.PayOut(_till.CashRegister, 20).DocumentNumber);
            Assert.False(_till.CashRegister.GetCashRegisterDriverParameters().CanPrintText);
            Assert.NotNull(_till.CashRegister.GetCashRegisterStatus(new GetCashRegisterStatusTask()));
            Assert.Empty(_till.CashRegister.GetQueryInfo().SupportedCommands);
        }

        [Fact]
        public void RefundOfAPastOrderFindsItThroughTheRememberedOrderId()
        {
            var order = PaidOrder("Tartare", 16);
            // The reason and the confirmation for the refund of a past order, in the order they
            // are asked.
            _till.Host.ViewManager.Answers.Enqueue("Customer left");
            _till.Host.ViewManager.Answers.Enqueue("ok");

            _till.Host.DoCheque(_till.CashRegister, order, isRefund: true, pastOrder: true);

            // Minus the two units at 16.
            Assert.Contains("Void", _till.WaitForEfr("T -32.00"));
            Assert.Null(new Storage().TryGetPaymentTransaction(order.Id));

            // A fresh order sent down the past-order path must still be stored as a sale.
            var resolved = _till.NewOrder(new[] { Product("Tartare", 1, 16, 10) }, ("Cash", 20));
            _till.Host.ViewManager.Answers.Enqueue("ok");
            _till.Host.DoCheque(_till.CashRegister, resolved, pastOrder: true);
            Assert.NotNull(new Storage().TryGetPaymentTransaction(resolved.Id));
        }

        [Fact]
        public void GuestBillThenDuplicateAreRegisteredAndPrinted()
        {
            var order = _till.NewOrder(new[] { Product("Café", 2, 2, 10) });
            Assert.True(_till.Host.Bill(order));
            Assert.Contains("NOTE", LastPrinted);
            // The first bill leaves data under EfstaFrBill on the order; the second Bill call on
            // the same order is treated as a duplicate and asks for a reason.
            Assert.NotNull(order.ExternalData["EfstaFrBill"]);

            _till.Host.ViewManager.Answers.Enqueue("Asked again");
            Assert.True(_till.Host.Bill(order));

            _till.WaitForEfr($"Audit 155: Bill duplicate #1 printed for order #{order.Number}");
            Assert.Contains("right=\"2\"", LastPrinted); // the second copy
            // Once the order is closed, Bill returns false.
            order.Status = OrderStatus.CLOSED;
            Assert.False(_till.Host.Bill(order));

            var delivery = _till.NewOrder(new[] { Product("Café", 1, 2, 10) });
            delivery.Tables.Clear(); // a delivery order sits at no table
            Assert.True(_till.Host.Bill(delivery));
            Assert.Contains("NOTE", LastPrinted);
        }

        [Fact]
        public void OrderAndUserChangesAreAudited()
        {
            var order = _till.NewOrder(new[] { Product("Crêpe", 1, 5, 10), Product("Eau", 1, 3, 5.5m) });
            _till.Host.CancelBill(order);
            _till.Host.StornOrder(order);
            _till.Host.SplitOrder(order);
            // Take(1) is evaluated again after the first deletion, so it picks the other item; the
            // audits below expect both names, one from a printed and one from an unprinted
            // deletion.
            _till.Host.DeleteItems(order, order.Items.Take(1).ToList(), printed: true);
            _till.Host.DeleteItems(order, order.Items.Take(1).ToList(), printed: false);
            _till.Host.DeleteOrder(order);
            // Kept so that the test can log back in as the first user after switching to the
            // second, which yields one log-out and one log-in audit.
            var alice = _till.Host.CurrentUser;
            _till.Host.LogOn(_till.Host.Data.Users[1]);
            _till.Host.LogOn(alice);

            _till.WaitForEfr($"Audit 324: Guest bill cancellation on order #{order.Number}");
            Assert.Equal(3, _till.EfrCount($"Audit 320: Order #{order.Number} created on"));
            _till.WaitForEfr($"Audit 323: Item  Crêpe deleted from the order #{order.Number}");
            _till.WaitForEfr($"Audit 323: Item  Eau deleted from the order #{order.Number}");
            _till.WaitForEfr("Audit 40: User Alice Logged Out");
            _till.WaitForEfr("Audit 80: User Bob Logged In");
        }

        [Fact]
        public void RestaurantAndTerminalChangesReconfigureEfr()
        {
            var restaurant = _till.Host.Restaurant;
            // Three configurations are expected after this point: one for the restaurant change
            // and one for each rename.
            var configurations = _till.EfrCount("POST /cfg");
            _till.Host.ChangeRestaurant(new Brarovo.Front.Api.Data.Organization.Restaurant
            {
                Name = restaurant.Name, LegalName = "Petit Bistro SAS", LegalAddress = restaurant.LegalAddress, LegalAddressDetailed = restaurant.LegalAddressDetailed,
                Address = restaurant.Address, TaxId = restaurant.TaxId, AccountingReasonCode = restaurant.AccountingReasonCode,
                DepartmentCode = restaurant.DepartmentCode, RegistrationNumber = restaurant.RegistrationNumber
            });
            _till.Host.RenameTerminal(_till.Host.CurrentTerminal, "Caisse 1");
            _till.Host.RenameTerminal(_till.Host.CurrentTerminal, "Till 1");

            Assert.Equal(configurations + 3, _till.EfrCount("POST /cfg"));
            // The rename to "Caisse 1" reaches the configuration with its space dropped.
            _till.WaitForEfr("POST /cfg?RN=75_Caisse1");
            // At least three, since the store-change audit is also logged by what earlier tests
            // did on the shared till.
            Assert.True(_till.EfrCount("Audit 410: Store properties changed") >= 3);
        }

        [Fact]
        public void DocumentsWithANoPrintSectionAreNotPrinted()
        {
            // A section named NoPrint replaces the whole document with a noprint element, while an
            // unnamed section leaves the document printed.
            _till.Host.Print(_till.Host.BillPrinter, new Document { Markup = XElement.Parse("<doc><section name=\"NoPrint\"/><line/></doc>") }, false);
            Assert.Equal("<noprint />", LastPrinted);
            _till.Host.Print(_till.Host.BillPrinter, new Document { Markup = XElement.Parse("<doc><section/><line/></doc>") }, false);
            Assert.Contains("<line />", LastPrinted);
            // A lowercase noprint section inside a pulse document on the receipt printer is still
            // printed as it stands.
            _till.Host.Print(_till.Host.ReceiptPrinter, new Document { Markup = XElement.Parse("<pulse><section name=\"noprint\"/></pulse>") }, false);
            Assert.StartsWith("<pulse>", LastPrinted);
        }

        [Fact]
        public void ToggleDecidesWhetherTheReceiptIsPrinted()
        {
            // The popup is switched off so that the toggle alone decides whether a receipt is
            // printed; finally restores the usual settings for the other tests.
            var withoutPopup = _till.Settings(("Host", "localhost"), ("Port", _till.EfrPort), ("SIRET", "12345678900012"), ("PrintReceiptPopup", false));
            _till.CashRegister.Setup(withoutPopup);
            try
            {
                // The first toggle turns fiscal receipt printing off, so the paid order prints
                // nothing; the second turns it back on.
                _till.Host.Toggle("Print fiscal receipts");
                var printed = _till.Host.Printed.Count;
                PaidOrder();
                Assert.Equal(printed, _till.Host.Printed.Count);
                _till.Host.Toggle("Print fiscal receipts");
                PaidOrder();
                Assert.Contains("TICKET DE VENTE", LastPrinted);
            }
            finally
            {
                _till.CashRegister.Setup(_till.Settings(("Host", "localhost"), ("Port", _till.EfrPort), ("SIRET", "12345678900012")));
            }
        }

        [Fact]
        public void ClosedOrderButtonPrintsACopyWithTheReprintCount()
        {
            var order = PaidOrder("Magret", 21);
            var button = _till.Host.ClosedOrderButtons.Single();
            // The button's action takes the view manager, the order and the first register, and
            // prints a copy that counts as the second one.
            button.Action((_till.Host.ViewManager, order, _till.Host.CashRegisters[0]));
            Assert.Contains("DUPLACATE", LastPrinted);
            Assert.Contains("<pair left=\"Number of copies:\" right=\"2\" />", LastPrinted);

            var printed = _till.Host.Printed.Count;
            // An order id with no stored data prints nothing and shows a message instead.
            _till.Host.PastOrderButtons.Single().Action((_till.Host.ViewManager, new PastOrder { OrderId = Guid.NewGuid() }));
            Assert.Equal(printed, _till.Host.Printed.Count);
            Assert.EndsWith("No fiscal receipt data is available for this order.", _till.Host.ViewManager.Shown.Last());
        }

        [Fact]
        public void CultureChangeIsAppliedToTheThread()
        {
            try
            {
                _till.Host.ChangeCulture(CultureInfo.GetCultureInfo("fr-FR"));
                Assert.Equal("fr-FR", Thread.CurrentThread.CurrentCulture.Name);
                Assert.Equal("fr-FR", CultureInfo.DefaultThreadCurrentUICulture.Name);
            }
            finally
            {
                // Restores the invariant culture so that later tests format numbers as before.
                _till.Host.ChangeCulture(CultureInfo.InvariantCulture);
            }
        }
    }
}
