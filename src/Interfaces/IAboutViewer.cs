/*
 * Shows a view through the given view manager.
 */
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.EfstaFr.Interfaces
{
    internal interface IAboutViewer
    {
        void Show(IViewManager vm);
    }
}
