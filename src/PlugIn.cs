/*
 * Registers the base-station feature with the host: a translated title, an icon from the
 * assembly's resources, and RTKBaseViewModel as the screen to open.
 */
using HostShare;
using HostShare.Service;
using RTKBase;
using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace RTKBase
{
    public class PlugIn : IPlugIn
    {
        public string Title
        {
            get { return Tr.Get("RTKBase.Text"); }
        }

        public BitmapImage Logo => new BitmapImage(new Uri("pack://application:,,,/RTKBase;Component/logo.ico"));

        public object Tag { get; set; }

        public Type ViewMode => typeof(RTKBaseViewModel);
    }
}
