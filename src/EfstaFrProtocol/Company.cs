using Newtonsoft.Json;

namespace Brarovo.Front.Api.EfstaFr.EfstaFrProtocol
{
    /// <summary>
    /// Информация о ресторане.
    /// </summary>
    public sealed class Company
    {
        /// <summary>
        /// Наименование ресторана. <see langword="null"/> заполняется SDK из лицензии на станцию.
        /// </summary>
        [JsonProperty("Nam", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Name { get; set; }

        /// <summary>
        /// Страна ресторана, значение записывается в бизнес-параметрах ресторана. Может быть <see langword="null"/>.
        /// </summary>
        [JsonProperty("Ctry", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Country { get; set; }

        /// <summary>
        /// Налоговый идентификатор ресторана, значение записывается в бизнес-параметрах ресторана. Может быть <see langword="null"/>.
        /// </summary>
        [JsonProperty("TaxId", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string TaxId { get; set; }

        /// <summary>
        /// Код учета французских ресторанов NAF (APE), значение записывается в бизнес-параметрах ресторана. Может быть <see langword="null"/>.
        /// </summary>
        [JsonProperty("FR_NAF", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string CodeNaf { get; set; }
    }
}
