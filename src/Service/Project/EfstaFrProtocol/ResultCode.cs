/*
 * Result codes that Newtonsoft.Json reads and writes as the strings "OK", "NO" or "BAD", not as
 * numbers.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Brarovo.Front.Api.EfstaFr.Service.Project.EfstaFrProtocol
{
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum ResultCode
    {
        [EnumMemberAttribute(Value = "OK")] OK,

        [EnumMemberAttribute(Value = "NO")] NO,

        [EnumMemberAttribute(Value = "BAD")] BAD
    }
}
