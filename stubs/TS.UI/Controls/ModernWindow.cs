// Stand-in for the host UI library's ModernWindow (TS.UI.Controls): a plain WPF window.
using System.Windows;

namespace TS.UI.Controls
{
    public class ModernWindow : Window
    {
    }
}
