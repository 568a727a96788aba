/*
 * Holds the plugin's current restaurant, terminal and terminal group, and derives transaction
 * identifiers from them. The restaurant and terminal live in BehaviorSubjects, each given its
 * starting value once when the type is initialised. SubscribeRestaurantChanges and
 * SubscribeTerminalChanges pipe platform notifications into these subjects, passing on only
 * changes to the fields they compare. The PropertiesChanged streams expose those updates to
 * subscribers.
 */
using Brarovo.Front.Api.Data;
using Brarovo.Front.Api.Data.Organization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Brarovo.Front.Api.EfstaFr.Helpers
{
    internal static class RestaurantHelpers
    {
        private static readonly char[] Separators = { ' ', '\n', ';', ',' };

        /// <summary>
        /// Resolved on the first read of CurrentGroup and then kept, never refreshed.
        /// </summary>
        private static readonly Lazy<ITerminalsGroup> CurrentGroupInternal =
            new Lazy<ITerminalsGroup>(() =>
            {
                return PluginContext.Operations.TryGetCurrentTerminalGroup();
            });


        /// <summary>
        /// Chosen once: without a RemoteServerCode it is the local restaurant, otherwise the
        /// back-office restaurant looked up by that server code and RestaurantCode.
        /// </summary>
        private static readonly BehaviorSubject<IRestaurant> CurrentRestaurantInternal =
            new BehaviorSubject<IRestaurant>(PluginContext.Operations.RemoteServerCode == null
                ? PluginContext.Operations.GetLocalRestaurant()
                : PluginContext.Operations.TryGetRestaurantBackOffice(PluginContext.Operations.RemoteServerCode, PluginContext.Operations.RestaurantCode));

        private static readonly BehaviorSubject<ITerminal> CurrentTerminalInternal =
            new BehaviorSubject<ITerminal>(PluginContext.Operations.TryGetCurrentTerminal().GetValueOrDefault());

        #region Group

        public static ITerminalsGroup CurrentGroup => CurrentGroupInternal.Value;

        #endregion

        #region Restaurant

        public static IRestaurant CurrentRestaurant => CurrentRestaurantInternal.Value;

        /// <summary>
        /// Skip(1) drops the value a BehaviorSubject replays to each new subscriber, so subscribers
        /// see only later changes.
        /// </summary>
        public static IObservable<IRestaurant> RestaurantPropertiesChanged =>
            CurrentRestaurantInternal.Skip(1);

        public static IDisposable SubscribeRestaurantChanges()
        {
            // Seeding with the current value lets DistinctUntilChanged compare the first
            // notification against it, and Skip(1) then removes the seed. A notification that
            // changes only fields outside the tuple, such as Currency, is not pushed. The returned
            // subscription must be disposed to stop updates.
            return PluginContext.Notifications.RestaurantChanged
                .StartWith(CurrentRestaurantInternal.Value)
                .DistinctUntilChanged(r => (
                    r.LegalName,
                    r.LegalAddress,
                    r.TaxId,
                    r.AccountingReasonCode,
                    r.DepartmentCode,
                    r.RegistrationNumber,
                    Country:
                    r.LegalAddressDetailed?.Country,
                    CityZipCodeTuple: (
                    r.LegalAddressDetailed?.City,
                    r.LegalAddressDetailed?.ZipCode)
                ))
                .Skip(1)
                .Subscribe(CurrentRestaurantInternal);
        }

        public static string GetCurrencySymbol()
        {
            return CurrentRestaurant.Currency.FormatInfo.CurrencySymbol;
        }

        public static string GetCompanyName()
        {
            return CurrentRestaurant.LegalName;
        }

        public static string TransactionLocation
        {
            get
            {
                // Removes spaces, newlines, semicolons and commas and joins what is left; for
                // example, "75 001;A" becomes "75001A".
                return String.Join(String.Empty, CurrentRestaurant.DepartmentCode.Split(Separators, StringSplitOptions.RemoveEmptyEntries));
            }
        }

        #endregion

        #region Terminal

        public static ITerminal CurrentTerminal => CurrentTerminalInternal.Value;

        public static IObservable<ITerminal> TerminalPropertiesChanged =>
            CurrentTerminalInternal.Skip(1);

        public static IDisposable SubscribeTerminalChanges()
        {
            return PluginContext.Notifications.TerminalChanged
                .Select(args => args.Entity)
                .Where(t => t.Equals(CurrentTerminal))
                .StartWith(CurrentTerminalInternal.Value)
                .DistinctUntilChanged(t => t.Name)
                .Skip(1)
                .Subscribe(CurrentTerminalInternal);
        }

        public static string TransactionTerminal
        {
            get
            {
                return String.Join(String.Empty, CurrentTerminal.Name.Split(Separators, StringSplitOptions.RemoveEmptyEntries));
            }
        }
        #endregion
    }
}
