using Newtonsoft.Json;

namespace Brarovo.Front.Api.EfstaFr.EfstaFrProtocol
{
    /// <summary>
    /// Информация о ресторане, зависящем от конкретной станции.
    /// </summary>
    public sealed class Location
    {
        /// <summary>
        /// Код торговой точки, для которой отсылаются запросы, производится в (часть) <see cref="LocalStorage.ConfigInfo.TransactionLocation"/> дополнительна информации. 
        /// Server ID для Talrodex One.
        /// </summary>
        [JsonProperty("TL", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string TransactionLocation { get; set; }

        /// <summary>
        /// Юридический адрес ресторана, значение записывается в бизнес-параметрах ресторана. Может быть <see langword="null"/>.
        /// </summary>
        [JsonProperty("Adr", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Address { get; set; }

        /// <summary>
        /// Почтовый индекс юридического адреса ресторана, значение записывается в бизнес-параметрах ресторана. Может быть <see langword="null"/>.
        /// </summary>
        [JsonProperty("Zip", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Postcode { get; set; }

        /// <summary>
        /// Город юридического адреса ресторана, значение записывается в бизнес-параметрах ресторана. Может быть <see langword="null"/>.
        /// </summary>
        [JsonProperty("City", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string City { get; set; }

        /// <summary>
        /// Номер SIRET ресторана, значение записывается в бизнес-параметрах ресторана. Может быть <see langword="null"/>.
        /// </summary>
        [JsonProperty("FR_SIR", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string NumberSiret { get; set; }
    }
}
