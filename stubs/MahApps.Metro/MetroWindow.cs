// Stand-in for MahApps.Metro's MetroWindow (MahApps.Metro can't be had here): a plain WPF Window.
namespace MahApps.Metro.Controls
{
    public class MetroWindow : System.Windows.Window
    {
    }
}
