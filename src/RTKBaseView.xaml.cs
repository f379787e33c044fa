/*
 * Code-behind for the main Metro window that only loads its XAML-defined components.
 */
using MahApps.Metro.Controls;
using RTKBase;
using System.IO.Ports;

namespace RTKBase
{
    public partial class RTKBaseView : MetroWindow
    {
        public RTKBaseView()
        {
            InitializeComponent();
        }
    
    }
}
