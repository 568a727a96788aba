/*
 * Keeps the current terminal group, restaurant and terminal for the plugin and derives the
 * location and terminal codes that requests send. The group is read lazily, once. The restaurant
 * and terminal are held in BehaviorSubjects seeded when the type initializes.
 * SubscribeRestaurantChanges and SubscribeTerminalChanges feed change notifications into those
 * subjects. They must be called, and their returned IDisposable kept, for CurrentRestaurant and
 * CurrentTerminal to follow changes.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using JetBrains.Annotations;
using Brarovo.Front.Api.Data.Organization;

namespace Brarovo.Front.Api.EfstaFr.Service.Project.Helpers
{
    internal static class RestaurantHelpers
    {
        private static readonly char[] Separators;
        private static readonly Lazy<ITerminalsGroup> CurrentGroupInternal;
        private static readonly BehaviorSubject<IRestaurant> CurrentRestaurantInternal;
        private static readonly BehaviorSubject<ITerminal> CurrentTerminalInternal;

        static RestaurantHelpers()
        {
            // Lazy delays the lookup until CurrentGroup is first read and then caches that result,
            // so later group changes are not seen.
            CurrentGroupInternal = new Lazy<ITerminalsGroup>(
                () => PluginContext.Operations.GetRestaurantOperations().GetCurrentOrganizationData().CurrentTerminalsGroup);
            CurrentRestaurantInternal = new BehaviorSubject<IRestaurant>(PluginContext.Operations.GetCurrentRestaurant());
            CurrentTerminalInternal =
                new BehaviorSubject<ITerminal>(PluginContext.Operations.GetCurrentTerminal());
        }

        [NotNull]
        public static ITerminalsGroup CurrentGroup => CurrentGroupInternal.Value;

        [NotNull]
        public static IRestaurant CurrentRestaurant => CurrentRestaurantInternal.Value;

        /// <summary>
        /// Skip(1) drops the seed value that a BehaviorSubject replays to each new subscriber, so
        /// observers see only later changes.
        /// </summary>
        [NotNull]
        public static IObservable<IRestaurant> RestaurantPropertiesChanged => CurrentRestaurantInternal.Skip(1);

        public static IDisposable SubscribeRestaurantChanges()
        {
            // StartWith seeds DistinctUntilChanged with the current restaurant, so the first
            // notification is compared against it, and Skip(1) then drops that seed. Only a change
            // in one of the tuple's fields goes on to the subject. For example, a change to the
            // currency alone is filtered out, so CurrentRestaurant.Currency can stay stale.
            return PluginContext.Notifications.RestaurantChanged
                .StartWith(CurrentRestaurantInternal.Value)
                .DistinctUntilChanged(r => (r.LegalName, r.LegalAddress, r.TaxId, r.AccountingReasonCode,
                    r.DepartmentCode, r.RegistrationNumber, r.LegalAddressDetailed?.Country,
                    r.LegalAddressDetailed?.City, r.LegalAddressDetailed?.ZipCode))
                .Skip(1)
                .Subscribe(CurrentRestaurantInternal);
        }

        [NotNull]
        public static string GetCurrencySymbol() => CurrentRestaurant.Currency.FormatInfo.CurrencySymbol;

        [NotNull]
        public static string GetCompanyName() => CurrentRestaurant.LegalName;

        [NotNull]
        public static string TransactionLocation
        {
            // Removes every separator character from the department code; for example, with a
            // space as a separator, "75 001" becomes "75001". Separators is never assigned, so Split
            // breaks on white-space characters.
            get { return String.Join(String.Empty, CurrentRestaurant.DepartmentCode.Split(Separators, StringSplitOptions.RemoveEmptyEntries)); }
        }

        [NotNull]
        public static ITerminal CurrentTerminal => CurrentTerminalInternal.Value;

        [NotNull]
        public static IObservable<ITerminal> TerminalPropertiesChanged => CurrentTerminalInternal.Skip(1);

        public static IDisposable SubscribeTerminalChanges()
        {
            // Only notifications whose entity equals the current terminal pass. Of those, only a
            // change of Name reaches the subject, after the same StartWith and Skip(1) seeding as
            // the restaurant pipeline.
            return PluginContext.Notifications.TerminalChanged
                .Select(args => args.Entity)
                .Where(t => t.Equals(CurrentTerminal))
                .StartWith(CurrentTerminalInternal.Value)
                .DistinctUntilChanged(t => t.Name)
                .Skip(1)
                .Subscribe(CurrentTerminalInternal);
        }

    [NotNull]
        public static string TransactionTerminal
    {
        // Removes separators from the terminal name in the same way TransactionLocation does for
        // the department code.
        get { return String.Join(String.Empty, CurrentTerminal.Name.Split(Separators, StringSplitOptions.RemoveEmptyEntries)); }
    }
}
}
