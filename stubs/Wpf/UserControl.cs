// Stand-in for WPF under Mono (WPF does not run there): the base type and the field types of the
// plug-in's certification window, so that the plug-in's types load. The window is never shown here.
namespace System.Windows.Controls
{
    public class UserControl
    {
    }

    public class TextBlock
    {
    }

    public class Image
    {
    }
}
