/*
 * Position kinds that Newtonsoft.Json writes as the strings "Pos", "Mod" and "Lin" instead of
 * numbers.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Brarovo.Front.Api.EfstaFr.Service.Project.EfstaFrProtocol
{
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum PositionType
    {
        [EnumMemberAttribute(Value = "Pos")] Pos,

        [EnumMemberAttribute(Value = "Mod")] Mod,

        [EnumMemberAttribute(Value = "Lin")] Lin
    }
}
