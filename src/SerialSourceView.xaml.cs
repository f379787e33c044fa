using RTKBase;
using RTKBase.Ntrip;
using Component.RTK;
using System.IO.Ports;
using MahApps.Metro.IconPacks;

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
