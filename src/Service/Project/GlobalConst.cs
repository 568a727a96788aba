/*
 * Holds the plugin name, read from this assembly's name.
 */
using System.Reflection;

namespace Brarovo.Front.Api.EfstaFr.Service.Project
{
    internal class GlobalConst
    {
        internal static readonly string NamePlugin = Assembly.GetExecutingAssembly().GetName().Name;
    }
}
