/*
 * Code-behind for the settings Metro window that only loads its XAML-defined components.
 */
using MahApps.Metro.Controls;

namespace RTKBase
{
    public partial class SettingView : MetroWindow
    {
        public SettingView()
        {
            InitializeComponent();
        }
    }
}
