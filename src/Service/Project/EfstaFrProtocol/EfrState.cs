/*
 * Carries a single Version string and has no JSON attributes, so the default property name is
 * used.
 */
namespace Brarovo.Front.Api.EfstaFr.Service.Project.EfstaFrProtocol
{
    internal sealed class EfrState
    {
        public string Version { get; set; }
    }
}
