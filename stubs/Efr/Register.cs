// Stand-in for the EFR fiscal register service: the journal and every answer, computed from the requests.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Efr
{
    /// <summary>
    /// A request the register turns down: RC "BAD" for a malformed or incomplete one, "NO" for a
    /// well-formed one it refuses.
    /// </summary>
    sealed class RefusedException : Exception
    {
        public RefusedException(string resultCode, string message, int httpStatus) : base(message)
        {
            ResultCode = resultCode;
            HttpStatus = httpStatus;
        }

        public string ResultCode { get; }
        public int HttpStatus { get; }

        public static RefusedException Bad(string message) => new RefusedException("BAD", message, 400);
        public static RefusedException No(string message) => new RefusedException("NO", message, 200);
    }

    /// <summary>One registered transaction as the journal keeps it.</summary>
    sealed class StoredTransaction
    {
        public string Kind;
        public string DateTime;
        public string FiscalNumber;
        public decimal Total;
        public JObject Completion;
        public int ReprintCount;
        public string VoidedBy;
    }

    /// <summary>The numbering of one location and terminal.</summary>
    sealed class TerminalState
    {
        public int LastTransactionNumber;
        public readonly Dictionary<string, int> LastDocumentNumbers = new Dictionary<string, int>();
        public decimal PeriodTotal;
        public int Closings;
        public string LastClosingDate;
        public int LastClosingSequence;
    }

    sealed class Register
    {
        const string Sale = "Sale", Void = "Void", Bill = "Bill", Duplicate = "Duplicate", Closing = "Closing", Info = "Info";
        static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        /// <summary>Tax groups and rates, as SettingsHelpers.DefaultTaxItems of the plug-in.</summary>
        static readonly Dictionary<string, decimal> TaxRates = new Dictionary<string, decimal>
        {
            ["A"] = 20m, ["B"] = 10m, ["C"] = 5.5m, ["D"] = 2.1m, ["E"] = 0m,
        };

        readonly List<JObject> _journal = new List<JObject>();
        readonly Dictionary<string, StoredTransaction> _transactions = new Dictionary<string, StoredTransaction>();
        readonly Dictionary<string, TerminalState> _terminals = new Dictionary<string, TerminalState>();
        readonly Dictionary<string, JObject> _configurations = new Dictionary<string, JObject>();
        JObject _currentConfiguration;
        string _lastSignature = "";

        public JObject State() => new JObject { ["Version"] = "EFR stand-in 1.0", ["Journal"] = _journal.Count };

        /// <summary>The default register is taken once configured; later ones are named "TL_TT".</summary>
        public JObject ConfigurationState() => new JObject { ["RN_TT"] = _configurations.ContainsKey("def"), ["Result"] = Ok(null) };

        public JObject CurrentConfiguration() => (JObject)_currentConfiguration?.DeepClone() ?? new JObject();

        public JObject Configure(string name, JObject request)
        {
            var configuration = request["Cfg"] as JObject ?? throw RefusedException.Bad("The request carries no configuration (Cfg).");
            var location = Text(configuration["Loc"] as JObject, "TL");
            var terminal = Text(configuration["Trm"] as JObject, "TT");
            if (string.IsNullOrEmpty(name)) throw RefusedException.Bad("The configuration names no register (RN).");
            if (location == null || terminal == null)
                throw RefusedException.Bad("The configuration names no location (Loc.TL) or no terminal (Trm.TT).");
            if (name != "def" && name != location + "_" + terminal)
                throw RefusedException.Bad($"The register name RN '{name}' is neither 'def' nor '{location}_{terminal}'.");

            _configurations[name] = configuration;
            _currentConfiguration = configuration;
            Append(string.Join("|", _journal.Count + 1, "Cfg", name, configuration.ToString(Formatting.None)));
            return new JObject { ["RN_TT"] = true, ["Result"] = Ok(null) };
        }

        public JObject RegisterAudit(JObject audit)
        {
            if (audit == null) throw RefusedException.Bad("The audit is not a JSON object.");
            var location = Required(audit, "TL");
            var terminal = Required(audit, "TT");
            var date = Date(audit);
            var code = audit.Value<int?>("Code") ?? 0;
            if (code <= 0) throw RefusedException.Bad("The audit has no event code (Code).");
            var title = Required(audit, "Title");

            var sequence = _journal.Count + 1;
            var payload = string.Join("|", sequence, "Audit", location, terminal, date, code, title, Text(audit, "Dsc"), Text(audit, "Opr"));
            var fiscal = new JObject
            {
                ["Payload"] = payload,
                ["Signature"] = Append(payload),
                ["Tag"] = new JArray { Tag("SQ", sequence, "N° séquence:") },
            };
            return new JObject { ["AuditC"] = new JObject { ["SQ"] = sequence, ["Result"] = Ok(null), ["Fis"] = fiscal } };
        }

        /// <summary>
        /// Registers a sale, a void (from /register/void or "Void": true), a bill ("NFS": "BILL"),
        /// a bill duplicate ("NFS": "DUP"), a closing ("NFS": "Z") or another text record.
        /// </summary>
        public JObject RegisterTransaction(JObject request, bool voidRequested)
        {
            var receipt = (request["Tra"] as JObject)?["ESR"] as JObject
                          ?? throw RefusedException.Bad("The request carries no receipt (Tra.ESR).");
            var location = Required(receipt, "TL");
            var terminal = Required(receipt, "TT");
            var date = Date(receipt);
            var signedText = Text(receipt, "NFS");

            string kind;
            StoredTransaction original = null;
            if (voidRequested || receipt.Value<bool?>("Void") == true)
            {
                kind = Void;
                original = Referenced(receipt, Sale);
                if (original.VoidedBy != null)
                    throw RefusedException.No($"Transaction {Text(receipt, "RTN")} was already voided by transaction {original.VoidedBy}.");
            }
            else if (signedText == "DUP")
            {
                kind = Duplicate;
                original = Referenced(receipt, Bill);
            }
            else if (signedText == "BILL") kind = Bill;
            else if (signedText == "Z") kind = Closing;
            else if (signedText != null || Text(receipt, "NF") != null) kind = Info;
            else kind = Sale;

            var gross = GrossByGroup(receipt["PosA"], kind == Sale || kind == Void || kind == Bill);
            var total = gross.Values.Sum();
            if (kind == Void && total > 0)
            {
                foreach (var group in gross.Keys.ToList()) gross[group] = -gross[group];
                total = -total;
            }
            if (kind == Void && -total > original.Total)
                throw RefusedException.No($"The void of {Money(-total)} exceeds the original total {Money(original.Total)}.");

            var warnings = new List<string>();
            if (kind == Sale || kind == Void)
            {
                var paid = (receipt["PayA"] as JArray)?.OfType<JObject>().Sum(p => Amount(p, "payment")) ?? 0m;
                if (paid != Math.Abs(total)) warnings.Add($"Payments {Money(paid)} differ from the total {Money(Math.Abs(total))}.");
            }

            // Every check passed: number, sign and keep it.
            var state = TerminalOf(location, terminal);
            var transactionNumber = (++state.LastTransactionNumber).ToString(Invariant);
            state.LastDocumentNumbers.TryGetValue(kind, out var documentNumber);
            state.LastDocumentNumbers[kind] = ++documentNumber;
            var sequence = _journal.Count + 1;
            var fiscalNumber = $"{location}-{terminal}-{transactionNumber}";

            var echoed = (JObject)receipt.DeepClone();
            echoed["TN"] = transactionNumber;
            echoed["DT"] = kind;
            echoed["DN"] = documentNumber.ToString(Invariant);
            if (kind == Duplicate)
            {
                // A duplicate carries no positions: it repeats the totals of its original.
                total = original.Total;
                echoed["T"] = Money(total);
                echoed["TaxA"] = original.Completion["ESR"]["TaxA"].DeepClone();
            }
            else
            {
                echoed["T"] = Money(total);
                echoed["TaxA"] = TaxLines(gross);
            }

            var tags = new JArray
            {
                Tag("FN", fiscalNumber, "N° fiscal:"),
                Tag("TN", transactionNumber, "N° transaction:"),
                Tag("SQ", sequence, "N° séquence:"),
            };
            if (original != null) tags.Add(Tag("RFN", original.FiscalNumber, kind == Void ? "Annule:" : "Original:"));
            if (kind == Duplicate) tags.Add(Tag("ReprintCnt", ++original.ReprintCount, "Duplicata n°:"));

            var taxes = string.Join(",", echoed["TaxA"].Select(t => $"{t["TaxG"]}:{t["Amt"]}"));
            var payload = string.Join("|", sequence, location, terminal, transactionNumber, kind, documentNumber, date, echoed["T"], taxes, fiscalNumber, original?.FiscalNumber);
            var completion = new JObject
            {
                ["SQ"] = sequence,
                ["Result"] = Ok(warnings),
                ["ESR"] = echoed,
                ["Fis"] = new JObject { ["Payload"] = payload, ["Signature"] = Append(payload), ["Tag"] = tags },
            };

            if (kind == Sale || kind == Void) state.PeriodTotal += total;
            if (kind == Closing)
            {
                completion["Z"] = new JObject
                {
                    ["Per"] = date.Substring(0, 10),
                    ["ZI"] = (++state.Closings).ToString(Invariant),
                    ["T"] = Money(state.PeriodTotal),
                    ["LastD"] = state.LastClosingDate,
                    ["LastSQ"] = state.LastClosingSequence,
                };
                state.PeriodTotal = 0m;
                state.LastClosingDate = date;
                state.LastClosingSequence = sequence;
            }

            if (kind == Void) original.VoidedBy = transactionNumber;
            _transactions[Key(location, terminal, transactionNumber)] = new StoredTransaction
            {
                Kind = kind, DateTime = date, FiscalNumber = fiscalNumber, Total = total, Completion = completion,
            };
            return new JObject { ["TraC"] = completion };
        }

        /// <summary>The stored transaction again, with its reprint count raised by one.</summary>
        public JObject Reprint(NameValueCollection query)
        {
            string name = query["RN"], location = query["TL"], terminal = query["TT"], number = query["TN"];
            if (string.IsNullOrEmpty(name)) throw RefusedException.Bad("The reprint names no register (RN).");
            if (name != "def" && !_configurations.ContainsKey(name)) throw RefusedException.No($"There is no register '{name}'.");
            if (string.IsNullOrEmpty(location) || string.IsNullOrEmpty(terminal) || string.IsNullOrEmpty(number))
                throw RefusedException.Bad("The reprint names no transaction (TL, TT, TN).");
            if (!_transactions.TryGetValue(Key(location, terminal, number), out var stored))
                throw RefusedException.No($"Transaction {location}/{terminal}/{number} is not in the journal.");

            stored.ReprintCount++;
            Append(string.Join("|", _journal.Count + 1, "Reprint", location, terminal, number, stored.FiscalNumber, stored.ReprintCount));
            var completion = (JObject)stored.Completion.DeepClone();
            var tags = (JArray)completion["Fis"]["Tag"];
            foreach (var old in tags.Where(t => (string)t["Name"] == "ReprintCnt").ToList()) old.Remove();
            tags.Add(Tag("ReprintCnt", stored.ReprintCount, "Réimpression n°:"));
            return new JObject { ["ReprintC"] = completion };
        }

        /// <summary>The transaction a void or duplicate refers to through RTL, RTT, RTN (RFN, RD when given).</summary>
        StoredTransaction Referenced(JObject receipt, string kind)
        {
            string location = Text(receipt, "RTL"), terminal = Text(receipt, "RTT"), number = Text(receipt, "RTN");
            if (location == null || terminal == null || number == null)
                throw RefusedException.Bad($"The {kind.ToLowerInvariant()} it refers to is not named (RTL, RTT, RTN).");
            if (!_transactions.TryGetValue(Key(location, terminal, number), out var original))
                throw RefusedException.No($"Transaction {location}/{terminal}/{number} is not in the journal.");
            if (original.Kind != kind)
                throw RefusedException.No($"Transaction {location}/{terminal}/{number} is a {original.Kind}, not a {kind}.");
            var fiscalNumber = Text(receipt, "RFN");
            if (fiscalNumber != null && fiscalNumber != original.FiscalNumber)
                throw RefusedException.No($"Transaction {location}/{terminal}/{number} has fiscal number {original.FiscalNumber}, not {fiscalNumber}.");
            var date = Text(receipt, "RD");
            if (date != null && date != original.DateTime)
                throw RefusedException.No($"Transaction {location}/{terminal}/{number} is of {original.DateTime}, not {date}.");
            return original;
        }

        /// <summary>
        /// The gross amount per tax group: each position ("Pos") in its group, each modifier
        /// ("Mod") in its own group or that of the position it names by PN, and a modifier for
        /// all positions (PN "*") spread over the groups in proportion to their amounts.
        /// </summary>
        static SortedDictionary<string, decimal> GrossByGroup(JToken positions, bool required)
        {
            var gross = new SortedDictionary<string, decimal>(StringComparer.Ordinal);
            var lines = (positions as JArray)?.OfType<JObject>().ToList() ?? new List<JObject>();
            if (required && lines.Count == 0) throw RefusedException.Bad("The receipt has no positions (PosA).");
            var unknown = lines.FirstOrDefault(l => Text(l, "_") != "Pos" && Text(l, "_") != "Mod" && Text(l, "_") != "Lin");
            if (unknown != null) throw RefusedException.Bad($"Position '{Text(unknown, "Dsc")}' is of unknown type '{Text(unknown, "_")}'.");

            var groupOfPosition = new Dictionary<string, string>();
            foreach (var line in lines.Where(l => Text(l, "_") == "Pos"))
            {
                var group = Text(line, "TaxG");
                if (group == null || !TaxRates.ContainsKey(group))
                    throw RefusedException.Bad($"Position '{Text(line, "Dsc")}' has no tax group A to E (TaxG '{group}').");
                Add(gross, group, Amount(line, "position"));
                var number = Text(line, "PN");
                if (number != null) groupOfPosition[number] = group;
            }

            var forAll = 0m;
            foreach (var line in lines.Where(l => Text(l, "_") == "Mod"))
            {
                var number = Text(line, "PN");
                var group = Text(line, "TaxG");
                if (group == null && number == "*") forAll += Amount(line, "modifier");
                else if (group != null && TaxRates.ContainsKey(group)) Add(gross, group, Amount(line, "modifier"));
                else if (group == null && number != null && groupOfPosition.TryGetValue(number, out group)) Add(gross, group, Amount(line, "modifier"));
                else throw RefusedException.Bad($"Modifier '{Text(line, "Dsc")}' names neither a position (PN '{number}') nor a tax group (TaxG '{group}').");
            }

            if (forAll != 0m)
            {
                var positionsTotal = gross.Values.Sum();
                if (positionsTotal == 0m) throw RefusedException.Bad("A modifier for all positions (PN '*') has no positions to apply to.");
                var groups = gross.Keys.ToList();
                var left = forAll;
                for (var i = 0; i < groups.Count; i++)
                {
                    var share = i == groups.Count - 1 ? left : Math.Round(forAll * gross[groups[i]] / positionsTotal, 2, MidpointRounding.AwayFromZero);
                    gross[groups[i]] += share;
                    left -= share;
                }
            }
            return gross;
        }

        /// <summary>Tax lines with the tax included in the gross amount: tax = gross × rate / (100 + rate).</summary>
        static JArray TaxLines(SortedDictionary<string, decimal> gross) => new JArray(gross.Select(g =>
        {
            var rate = TaxRates[g.Key];
            var tax = Math.Round(g.Value * rate / (100m + rate), 2, MidpointRounding.AwayFromZero);
            return new JObject
            {
                ["_"] = "Tax", ["TaxG"] = g.Key, ["Prc"] = Money(rate),
                ["Net"] = Money(g.Value - tax), ["TAmt"] = Money(tax), ["Amt"] = Money(g.Value),
            };
        }));

        /// <summary>Adds a record to the journal and returns its signature, chained to the one before.</summary>
        string Append(string payload)
        {
            using (var sha = SHA256.Create())
            {
                _lastSignature = Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(_lastSignature + "\n" + payload)));
            }
            _journal.Add(new JObject { ["SQ"] = _journal.Count + 1, ["Payload"] = payload, ["Signature"] = _lastSignature });
            return _lastSignature;
        }

        TerminalState TerminalOf(string location, string terminal)
        {
            var key = location + "\n" + terminal;
            if (!_terminals.TryGetValue(key, out var state)) _terminals[key] = state = new TerminalState();
            return state;
        }

        static string Key(string location, string terminal, string number) => location + "\n" + terminal + "\n" + number;

        static JObject Ok(List<string> warnings)
        {
            var result = new JObject { ["RC"] = "OK" };
            if (warnings != null && warnings.Count > 0) result["Warning"] = new JArray(warnings);
            return result;
        }

        static JObject Tag(string name, object value, string label) =>
            new JObject { ["Name"] = name, ["Value"] = Convert.ToString(value, Invariant), ["Label"] = label };

        static void Add(IDictionary<string, decimal> sums, string key, decimal amount)
        {
            sums.TryGetValue(key, out var sum);
            sums[key] = sum + amount;
        }

        static string Text(JObject item, string name)
        {
            var value = item?[name];
            return value == null || value.Type == JTokenType.Null || (string)value == "" ? null : (string)value;
        }

        static string Required(JObject item, string name) =>
            Text(item, name) ?? throw RefusedException.Bad($"The field {name} is missing.");

        /// <summary>The local time D as the plug-in writes it (sortable form, e.g. 2024-03-05T14:07:09).</summary>
        static string Date(JObject item)
        {
            var text = Required(item, "D");
            if (!DateTime.TryParseExact(text, "s", Invariant, DateTimeStyles.None, out _))
                throw RefusedException.Bad($"The date D '{text}' is not of the form yyyy-MM-ddTHH:mm:ss.");
            return text;
        }

        static decimal Amount(JObject item, string what)
        {
            var text = Text(item, "Amt");
            if (text == null || !decimal.TryParse(text, NumberStyles.Number, Invariant, out var amount))
                throw RefusedException.Bad($"The {what} '{Text(item, "Dsc")}' has no amount Amt ('{text}').");
            return amount;
        }

        static string Money(decimal value) => value.ToString("0.00", Invariant);
    }
}
