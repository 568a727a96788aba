/*
 * Calls that exchange protocol objects such as Transaction, Configuration, Audit and
 * TransactionInfo for the matching completion objects, plus a state query and a check of a
 * returned Result.
 */
using Brarovo.Front.Api.EfstaFr.Models;
using Brarovo.Front.Api.EfstaFr.Service.Project.EfstaFrProtocol;

namespace Brarovo.Front.Api.EfstaFr.Interfaces
{
    internal interface IEfstaAPIService
    {
        void CheckError(Result result);

        EfrState GetEfrState(bool logFullInfo = true);

        ConfigurationCompletion Reconfigure(Configuration cfg);

        RootTransactionCompletion Register(Transaction tra);
        
        RootTransactionCompletion RegisterVoid(Transaction tra);
        
        RootAuditCompletion ResendAudit(Audit audit);

        /// <summary>
        /// Возвращает текущий конфиг
        /// </summary>
        Configuration GetCurrentConfiguration();
        
        RootTransactionCompletion Reprintcnt(TransactionInfo transactionInfo);
    }
}
