/*
 * Runs Example.exe in its own process as Till 2, against the shared till's data and EFR port, and
 * checks what it leaves behind: payment records moved into the main terminal's storage, the EFR
 * address copied into its config, and the exit after a failed plug-in start. RunTill2 builds a
 * fresh folder for each run and lets a test seed it before the start. It writes the data and the
 * script there and returns the exit code, the whole standard output and the folder.
 */
using System;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Brarovo.Front.Api.Host;
using Brarovo.Front.Api.EfstaFr.LocalStorage;
using Newtonsoft.Json;
using Xunit;
using static Tests.Till;

namespace Tests
{
    /// <summary>
    /// The second terminal of the restaurant is another host process: the example, started on
    /// Till 2 of the same data, while this process is the main terminal.
    /// </summary>
    [Collection("Till")]
    public class OtherTerminalTests
    {
        private readonly Till _till;

        public OtherTerminalTests(Till till) => _till = till;

        private (int ExitCode, string Output, string Dir) RunTill2(string script, Action<string> prepare = null)
        {
            // A new GUID folder for each run keeps the storage and config of every run apart.
            var dir = Path.Combine(_till.Directory, "till2-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            prepare?.Invoke(dir);
            var data = JsonConvert.DeserializeObject<HostData>(File.ReadAllText(Path.Combine(Here, "till2.json")), HostData.JsonSettings);
            // The terminal list with the free ports the shared till assigned replaces the one in
            // till2.json, so both processes use the same terminal ports.
            data.Terminals = _till.Host.Data.Terminals;
            File.WriteAllText(Path.Combine(dir, "till2.json"), JsonConvert.SerializeObject(data, HostData.JsonSettings));
            // Every EFR_PORT in a script becomes the live EFR port of the shared till.
            File.WriteAllText(Path.Combine(dir, "script.txt"), script.Replace("EFR_PORT", _till.EfrPort.ToString()));
            var process = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(Here, "Example.exe")}\" till2.json script.txt --dir \"{dir}\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = dir
            });
            // Output is read to its end before waiting, so a full pipe cannot stall the child; the
            // wait then allows up to two minutes.
            var output = process.StandardOutput.ReadToEnd();
            Assert.True(process.WaitForExit(120_000));
            return (process.ExitCode, output, dir);
        }

        [Fact]
        public void PaymentRecordsGoToTheMainTerminalAndComeBackForARefund()
        {
            var oldOrderId = Guid.NewGuid();
            // The seed creates an older local store holding one payment record for another order;
            // after the run that record must be in this process's storage and the old file must be
            // gone.
            var (exitCode, output, dir) = RunTill2("logon Bob\nregister Port=EFR_PORT PrintReceiptPopup=false\nopen-shift\npay 21\nstop\n", d =>
            {
                var folder = Directory.CreateDirectory(Path.Combine(d, "storage", "Brarovo.Front.Api.EfstaFr")).FullName;
                using (var connection = new SQLiteConnection($"Data Source={Path.Combine(folder, "Storage.sdf")}"))
                {
                    connection.Open();
                    var command = connection.CreateCommand();
                    command.CommandText = "CREATE TABLE PaymentTransactions (OrderId uniqueidentifier PRIMARY KEY, TransactionInfo ntext, Receipt ntext);" +
                                          "INSERT INTO PaymentTransactions VALUES (@id, '{}', '<doc/>')";
                    command.Parameters.AddWithValue("@id", oldOrderId);
                    command.ExecuteNonQuery();
                }
            });

            Assert.Equal(0, exitCode);
            Assert.Contains("TICKET DE VENTE", output);
            var order21 = new Guid("d0000000-0000-0000-0000-000000000021");
            // new Storage() reads the main terminal's storage, so finding both records here shows
            // they reached it from Till 2.
            Assert.NotNull(new Storage().TryGetPaymentTransaction(order21));
            Assert.Equal("<doc/>", new Storage().TryGetPaymentTransaction(oldOrderId).Receipt);
            Assert.False(File.Exists(Path.Combine(dir, "storage", "Brarovo.Front.Api.EfstaFr", "Storage.sdf")));

            (exitCode, output, _) = RunTill2("logon Bob\nregister Port=EFR_PORT PrintReceiptPopup=false\nopen-shift\nanswer Changed their mind\nrefund 21\n");
            Assert.Equal(0, exitCode);
            _till.WaitForEfr("Void TL 75 TT Till2");
        }

        [Fact]
        public void TheOtherTerminalTakesTheEfrAddressOfTheMainOne()
        {
            var (exitCode, _, dir) = RunTill2("logon Bob\nstop\n", d => // an old store without its table holds no records
                SQLiteConnection.CreateFile(Path.Combine(Directory.CreateDirectory(Path.Combine(d, "storage", "Brarovo.Front.Api.EfstaFr")).FullName, "Storage.sdf")));

            Assert.Equal(0, exitCode);
            // The script never sets a port, yet Till 2's config ends up holding the main
            // terminal's EFR port.
            Assert.Contains($"<Port>{_till.EfrPort}</Port>", File.ReadAllText(Path.Combine(dir, "configs", "config.xml")));
            _till.WaitForEfr("Audit 40: EFSTA Plugin Stopped");
        }

        [Fact]
        public void AFailedStartShowsAnErrorAndShutsDown()
        {
            // A plain file placed where the plug-in's storage folder belongs makes the start fail,
            // which must give exit code 1 and both messages.
            var (exitCode, output, _) = RunTill2("logon Bob\n", d =>
                File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(d, "storage")).FullName, "Brarovo.Front.Api.EfstaFr"), "not a folder"));

            Assert.Equal(1, exitCode);
            Assert.Contains("Host Error: Failed to start the plug-in", output);
            Assert.Contains("the plug-in asked to shut down", output);
        }
    }
}
