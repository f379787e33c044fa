/*
 * Code-behind for the CORS source view that only loads its XAML-defined components.
 */
using RTKBase.Ntrip;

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
