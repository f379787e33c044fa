/*
 * Code-behind for the WIFI source view that only loads its XAML-defined components.
 */
using RTKBase.Ntrip;

namespace RTKBase
{
    public partial class WifiSourceView
    {
        public WifiSourceView()
        {
            InitializeComponent();
        }
    }
}
