namespace Brarovo.Front.Api.EfstaFr.Interfaces
{
    /// <summary>
    /// Проверка версий EFR и плагина
    /// </summary>
    internal interface ICheckVersions
    {
        /// <summary>
        /// Compares the register service version with the plugin version.
        /// </summary>
        void Check();
    }
}
