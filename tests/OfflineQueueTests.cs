/*
 * Checks that a cancellation made while the EFR service cannot be reached is held back and sent
 * once the register points at the live EFR port again, by reading the order of the audit lines the
 * Efr.exe process printed.
 */
using System.Linq;
using Xunit;
using static Tests.Till;

namespace Tests
{
    [Collection("Till")]
    public class OfflineQueueTests
    {
        private readonly Till _till;

        public OfflineQueueTests(Till till) => _till = till;

        [Fact]
        public void AuditsWaitWhileEfrIsUnreachableAndAreResentInOrder()
        {
            var order = _till.NewOrder(new[] { Product("Soupe", 1, 7, 10) });
            // The register pointed at a port nothing answers on: EFR is unreachable.
            _till.CashRegister.Setup(_till.Settings(("Host", "localhost"), ("Port", FreePort())));
            _till.Host.StornOrder(order);
            // Setting up the register again with the live port and a SIRET is what restores the
            // connection, so the queued audits can only show up after this call.
            _till.CashRegister.Setup(_till.Settings(("Host", "localhost"), ("Port", _till.EfrPort), ("SIRET", "12345678900012")));

            var ended = _till.WaitForEfr("Audit 125: All data synced with EFR after reconnection");
            string[] lines;
            lock (_till.EfrLines) lines = _till.EfrLines.ToArray();
            // FindLastIndex takes the latest matching line, so lines left by earlier tests on the
            // shared till do not decide the order checked below.
            int At(string text) => System.Array.FindLastIndex(lines, l => l.Contains(text));
            Assert.True(At("Audit 120: Connection to EFR service restored") < At("Audit 123: Start sending data queue"));
            Assert.True(At("Audit 123: Start sending data queue") < At("Audit 70: Connection to EFR service lost"));
            Assert.True(At("Audit 70: Connection to EFR service lost") < At($"Audit 320: Order #{order.Number}"));
            Assert.True(At($"Audit 320: Order #{order.Number}") < System.Array.IndexOf(lines, ended));
        }
    }
}
