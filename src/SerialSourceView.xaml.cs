/*
 * Code-behind for the serial source view that only loads its XAML-defined components.
 */
using RTKBase;
using RTKBase.Ntrip;
using System.IO.Ports;

namespace RTKBase
{
    public partial class SerialSourceView
    {
        public SerialSourceView()
        {
            InitializeComponent();
        }
    }
}
