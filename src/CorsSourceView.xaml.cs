using RTKBase.Ntrip;
using Component.RTK;
using MahApps.Metro.IconPacks;

namespace RTKBase
{
    public partial class CorsSourceView
    {
        public CorsSourceView()
        {
            InitializeComponent();   
        }
    }
}
