using Newtonsoft.Json;

namespace Brarovo.Front.Api.EfstaFr.EfstaFrProtocol
{
    // Для хранения информации в файле со свойствами относительно фальшврации
    internal sealed class EfrState
    {
        /// <summary>
        /// Holds the stored version string only; no other state is kept in this type.
        /// </summary>
        public string Version { get; set; }
    }
}
