/*
 * Exercises the plug-in's classes directly rather than through the host. TransactionFactory builds
 * transactions from orders and cheque tasks, PrintDocumentGenerator renders receipts,
 * EfstaAPIService.CheckError maps EFR result codes, ConfigService reads and updates config.xml,
 * SettingsHelpers reads register settings, and the JSON extension methods parse results. Orders
 * come from the shared till and are added to its data. The one test that goes through the host's
 * DoCheque also stores transactions and alters the shift, which it puts back afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.EfstaFr.Extension;
using Brarovo.Front.Api.EfstaFr.Interfaces;
using Brarovo.Front.Api.EfstaFr.Models;
using Brarovo.Front.Api.EfstaFr.Service.EfstServices;
using Brarovo.Front.Api.EfstaFr.Service.Project;
using Brarovo.Front.Api.EfstaFr.Service.Project.EfstaFrProtocol;
using Brarovo.Front.Api.EfstaFr.Service.Project.Helpers;
using Brarovo.Front.Api.Exceptions;
using Xunit;
using static Tests.Till;

namespace Tests
{
    /// <summary>The rules, branches and error paths the jobs rest on.</summary>
    [Collection("Till")]
    public class RulesTests
    {
        private readonly Till _till;
        /// <summary>
        /// Built with both constructor arguments null and shared by every test in this class.
        /// </summary>
        private readonly TransactionFactory _factory = new TransactionFactory(null, null);

        public RulesTests(Till till) => _till = till;

        /// <summary>
        /// A minimal sale task for an order: its id, its number and the current time, with no
        /// refund flag.
        /// </summary>
        private ChequeTask Task(Order order) => new ChequeTask { OrderId = order.Id, OrderNumber = order.Number, OperationTime = DateTime.Now };

        [Fact]
        public void TransactionLinesAreNumberedWithOneDiscountLineAndKnownRatesOnly()
        {
            var order = _till.NewOrder(new IOrderRootItem[]
            {
                Product("Steak", 1, 40, 10, Modifier("Sauce", 1, 2, 10)),
                new ServiceItem { Service = new Brarovo.Front.Api.Data.Assortment.Product { Name = "Couvert" }, Cost = 8, TaxPercent = null },
            }, ("Card", 45));
            order.AppliedDiscounts.Add(new DiscountItem { DiscountSum = 3 });
            order.AppliedDiscounts.Add(new DiscountItem { DiscountSum = 2 });

            var lines = _factory.CreateOrderTransaction(Task(order), order, _till.Host.CurrentUser).SimpleReceipt.Positions;

            Assert.Equal(new[] { "1", "2", "3", "*" }, lines.Select(l => l.PositionNumber));
            Assert.Equal(new[] { "B", "B", "E", null }, lines.Select(l => l.TaxGroup));
            Assert.Equal(PositionType.Mod, lines[3].Type);
            Assert.Equal("-5.00", lines[3].Amount);
            Assert.Equal("-10.00", lines[3].Percent); // of the full 50.00

            // 12% matches none of the known rates, so building the bill throws instead of choosing
            // a group.
            var unknownRate = _till.NewOrder(new[] { Product("Vin", 1, 7, 12) });
            var error = Assert.Throws<InvalidOperationException>(() => _factory.CreateOrderBill(unknownRate, null));
            Assert.Equal("Unknown tax rate: 12%.", error.Message);
        }

        [Fact]
        public void ChangeIsTakenFromTheOnePaymentThatCanGiveIt()
        {
            // Two steaks at 23 make 46. The card keeps its 20, and the cash line drops from 50 to
            // the 26 still owed, because only the cash payment can give change.
            var order = _till.NewOrder(new[] { Product("Steak", 2, 23, 10) }, ("Card", 20), ("Cash", 50));
            var payments = _factory.CreateOrderTransaction(Task(order), order, _till.Host.CurrentUser).SimpleReceipt.Payments;
            Assert.Equal(new[] { "20.00", "26.00" }, payments.Select(p => p.Amount));

            // With two cash payments no single payment can take the change, so building the
            // transaction throws.
            var twoCash = _till.NewOrder(new[] { Product("Steak", 2, 23, 10) }, ("Cash", 30), ("Cash", 30));
            Assert.Throws<InvalidOperationException>(() => _factory.CreateOrderTransaction(Task(twoCash), twoCash, _till.Host.CurrentUser));
        }

        [Fact]
        public void RefundOfAGoneOrderIsRebuiltFromTheStoredOriginal()
        {
            var order = _till.NewOrder(new[] { Product("Café", 1, 2, 10), Product("Thé", 1, 3, 10) }, ("Cash", 5));
            var original = _factory.CreateOrderTransaction(Task(order), order, _till.Host.CurrentUser);
            // The stored data of the original sale, as a refund finds it once the order itself is
            // gone.
            var info = new TransactionInfo { TransactionNumber = "7", FiscalNumber = "75-Till1-7", TransactionData = original };
            // The refund is for an order id that is not in the till's data, and it lists Café
            // twice: 1 for 2 and then 2 for 4.
            var task = new ChequeTask
            {
                OrderId = Guid.NewGuid(), IsRefund = true,
                Sales = { new ChequeSale { Name = "Café", Amount = 1, Sum = 2 }, new ChequeSale { Name = "Café", Amount = 2, Sum = 4 } },
                CashPayments = { new ChequePayment { Name = "Cash", Sum = 6 } }
            };

            // Expected: both Café sales merge into one line of 3 at the original price of 2.00,
            // total 6.00, while PositionsCount still counts the two sales. The only payment is the
            // 6 in cash, and the void refers to the stored numbers and the reason.
            var refund = _factory.CreateOrderTransactionVoid(task, null, info, "Cold").SimpleReceipt;

            var line = Assert.Single(refund.Positions);
            Assert.Equal(("Café", "6.00", "3.000", "2.00", "B"), (line.Description, line.Amount, line.Quantity, line.Price, line.TaxGroup));
            Assert.Equal(2, refund.PositionsCount);
            Assert.Equal("6.00", Assert.Single(refund.Payments).Amount);
            Assert.True(refund.VoidTransaction);
            Assert.Equal(("7", "75-Till1-7", "Cold"), (refund.RefTransactionNumber, refund.RefFiscalNumber, refund.Reason));

            // 'Thé glacé' is not matched to the original 'Thé', so a refunded name must equal an
            // original line's name in full.
            task.Sales.Add(new ChequeSale { Name = "Thé glacé", Amount = 1, Sum = 4 });
            var unsold = Assert.Throws<InvalidOperationException>(() => _factory.CreateOrderTransactionVoid(task, null, info, "Cold"));
            Assert.Equal("Refunded sale 'Thé glacé' is not in the original transaction.", unsold.Message);
        }

        [Fact]
        public void ReceiptShowsTheCertifiedTotalsTaxesAndCopyNumber()
        {
            var order = _till.NewOrder(new[] { Product("Steak", 1, 20, 10) });
            var transaction = _factory.CreateOrderTransaction(Task(order), order, _till.Host.CurrentUser);
            // A completion as the EFR would return it: a total of 32.00, two tax groups and one
            // fiscal tag, with no ReprintCnt tag yet.
            var completion = new RootTransactionCompletion
            {
                TraC = new TransactionCompletion
                {
                    SimpleReceipt = new SimpleReceipt
                    {
                        Total = "32.00",
                        TaxArray = new List<Tax>
                        {
                            new Tax { TaxGroup = "A", Percent = "20", ExcludingTaxAmount = "10.00", TaxAmount = "2.00", IncludingTaxAmount = "12.00" },
                            new Tax { TaxGroup = "B", Percent = "10", ExcludingTaxAmount = "18.18", TaxAmount = "1.82", IncludingTaxAmount = "20.00" },
                        }
                    },
                    FiscalData = new FiscalData { Signature = "sig", FiscalTag = new List<FiscalTag> { new FiscalTag { Name = "FN", Value = "75-1", Label = "N°" } } }
                }
            };
            var generator = new PrintDocumentGenerator(new ConfigService(), new SettingsHelpers(new PluginContextWrapper()));

            var receipt = generator.GenerateReceiptDocument(transaction, completion, order).Markup.ToString(System.Xml.Linq.SaveOptions.DisableFormatting);
            Assert.Contains("TICKET DE VENTE", receipt);
            Assert.Contains("<ct>28.18</ct>", receipt); // net: 10.00 + 18.18
            // Each tax group prints as one row: group, percent with a % sign, net, tax and gross.
            Assert.Contains("<ct>A</ct><ct>20%</ct><ct>10.00</ct><ct>2.00</ct><ct>12.00</ct>", receipt);
            // Without a ReprintCnt tag the receipt counts a single copy.
            Assert.Contains("<pair left=\"Number of copies:\" right=\"1\" />", receipt);

            // A ReprintCnt of 2 marks the receipt as a copy and raises the count to 3, one more
            // than the tag.
            completion.TraC.FiscalData.FiscalTag.Add(new FiscalTag { Name = "ReprintCnt", Value = "2", Label = "Copy" });
            var copy = generator.GenerateReceiptDocument(transaction, completion, order).Markup.ToString(System.Xml.Linq.SaveOptions.DisableFormatting);
            Assert.Contains("DUPLACATE", copy);
            Assert.Contains("<pair left=\"Number of copies:\" right=\"3\" />", copy);
        }

        [Fact]
        public void EfrErrorsThrowWithTheServiceMessageAndWarningsAreOnlyLogged()
        {
            var service = new EfstaAPIService(new ConfigService());

            // A NO result throws with the service's user message, while BAD throws with the
            // generic data exchange text.
            var refused = Assert.Throws<DeviceException>(() => service.CheckError(new Result { ResultCode = ResultCode.NO, UserMessage = "Already voided." }));
            Assert.Equal("Already voided.", refused.Message);
            var bad = Assert.Throws<DeviceException>(() => service.CheckError(new Result { ResultCode = ResultCode.BAD }));
            Assert.Equal(Brarovo.Front.Api.EfstaFr.Resources.EfstaFrResources.EfrDataExchangeError, bad.Message);

            // An OK result that carries debug messages does not throw; it only writes a warning to
            // the host log.
            service.CheckError(new Result { ResultCode = ResultCode.OK, DebugMessage = new List<string> { "Payments differ." } });
            Assert.Contains(_till.Host.LogLines, l => l.Contains("WARN Warning occured.") );
        }

        [Fact]
        public void ChequesAreRefusedWithoutAFreshShiftTwiceOrWithoutAReason()
        {
            var order = _till.NewOrder(new[] { Product("Salade", 1, 12, 10) }, ("Card", 12));
            // The host's view manager takes its replies from this queue, one for each prompt.
            _till.Host.ViewManager.Answers.Enqueue("ok");
            _till.Host.DoCheque(_till.CashRegister, order);

            // Paying the same order a second time is refused, because a transaction for it is
            // already stored.
            var twice = Assert.Throws<DeviceException>(() => _till.Host.DoCheque(_till.CashRegister, order));
            Assert.StartsWith("There is stored transaction", twice.Message);

            // An empty reason followed by 'no' cancels the refund, and the order's stored
            // transaction is left in place.
            _till.Host.ViewManager.Answers.Enqueue("");
            _till.Host.ViewManager.Answers.Enqueue("no");
            var noReason = Assert.Throws<DeviceException>(() => _till.Host.DoCheque(_till.CashRegister, order, isRefund: true));
            Assert.Equal($"The payment return of order #{order.Number} was canceled.", noReason.Message);
            Assert.NotNull(new Brarovo.Front.Api.EfstaFr.LocalStorage.Storage().TryGetPaymentTransaction(order.Id));

            var session = _till.Host.CafeSessions[_till.CashRegister.DeviceId];
            var openTime = session.OpenTime;
            try
            {
                // A shift opened 25 hours ago is refused, and so is a register with no shift at
                // all; the finally block restores the time and the session for the tests that
                // follow.
                session.OpenTime = DateTime.Now.AddHours(-25);
                Assert.Throws<DeviceException>(() => _till.Host.DoCheque(_till.CashRegister, _till.NewOrder(new[] { Product("Salade", 1, 12, 10) })));
                _till.Host.CafeSessions.Remove(_till.CashRegister.DeviceId);
                Assert.Throws<DeviceException>(() => _till.Host.DoCheque(_till.CashRegister, _till.NewOrder(new[] { Product("Salade", 1, 12, 10) })));
            }
            finally
            {
                session.OpenTime = openTime;
                _till.Host.CafeSessions[_till.CashRegister.DeviceId] = session;
            }
        }

        [Fact]
        public void BrokenConfigIsKeptAsBakAndEmptyAddressesAreIgnored()
        {
            // The test edits the shared config.xml, so the finally block writes the original text
            // back whatever fails.
            var path = Path.Combine(_till.Host.GetConfigsDirectoryPath(), "config.xml");
            var good = File.ReadAllText(path);
            var service = new ConfigService();
            var changes = new List<(string, int)>();
            service.EfrAddressChanged += (s, e) => changes.Add(e);
            try
            {
                // Unparsable XML falls back to the default port 5618 and keeps the broken text as
                // one .bak file next to config.xml, which is then deleted.
                File.WriteAllText(path, "<config><Port>not a number");
                Assert.Equal(5618, service.Config.Port);
                var backup = Assert.Single(Directory.GetFiles(Path.GetDirectoryName(path), "config.xml.*.bak"));
                Assert.Equal("<config><Port>not a number", File.ReadAllText(backup));
                File.Delete(backup);

                // An empty host or a zero port raises no event; only a full address raises
                // EfrAddressChanged, exactly once, and is saved to the file.
                service.UpdateEfrAddress("", 5700);
                service.UpdateEfrAddress("efr.local", 0);
                Assert.Empty(changes);
                service.UpdateEfrAddress("efr.local", 5700);
                Assert.Equal(("efr.local", 5700), Assert.Single(changes));
                Assert.Contains("<Host>efr.local</Host>", File.ReadAllText(path));
            }
            finally
            {
                File.WriteAllText(path, good);
            }
        }

        [Fact]
        public void DefaultSettingsAndLookupByName()
        {
            var defaults = SettingsHelpers.CreateDefault();
            // The defaults hold these five named settings and the tax groups A to E, in that
            // order.
            Assert.Equal(new[] { "Host", "Port", "PrintFiscalReceipt", "PrintReceiptPopup", "SIRET" }, defaults.Settings.Select(s => s.Name).OrderBy(n => n));
            Assert.Equal(new[] { "A", "B", "C", "D", "E" }, defaults.FiscalRegisterTaxItems.Select(t => t.TaxId));

            var helpers = new SettingsHelpers(new PluginContextWrapper());
            Assert.Equal(5618, helpers.Port.Value);
            Assert.Equal("localhost", helpers.Host.Value);
            // Update replaces the whole settings list, so only a string Port is left: Host turns
            // null and reading Port throws InvalidCastException.
            helpers.Update(new DeviceSettings { Settings = { new DeviceStringSetting { Name = "Port", Value = "5618" } } });
            Assert.Null(helpers.Host);
            Assert.Throws<InvalidCastException>(() => helpers.Port);
        }

        [Fact]
        public void JsonHelpersReportFailuresInsteadOfThrowing()
        {
            // Whitespace, truncated JSON and the literal null each return false instead of
            // throwing, and the first two also give a message; unknown fields such as Extra are
            // ignored.
            Assert.False("  ".TryParseJson(out Result _, out var blank));
            Assert.Equal("Input string is null or empty", blank);
            Assert.False("{\"RC\":".TryParseJson(out Result _, out var broken));
            Assert.StartsWith("JSON Error", broken);
            Assert.False("null".TryParseJson(out Result _, out _));
            Assert.True("{\"RC\":\"NO\",\"Extra\":1}".TryParseJson(out Result result, out _));
            Assert.Equal(ResultCode.NO, result.ResultCode);
            // Serializing a null object also returns false, with a message.
            Assert.False(((Result)null).TrySerializeToJson(out _, out var none));
            Assert.Equal("Input object is null", none);
        }
    }
}
