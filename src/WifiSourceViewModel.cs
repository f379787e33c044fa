/*
 * A screen for the WIFI data source. It copies the base station's WIFI name and password from a
 * setting object when it is constructed, and writes them back through Update. Its setters raise
 * change notifications only when the value actually changes.
 */
using System;
using System.Collections.Generic;
using Stylet;
using StyletIoC;
using HostShare;

namespace RTKBase
{
    public class WifiSourceViewModel : Screen
    {
        private readonly IContainer _container;

        public string WifiName
        {
            get { return _wifiName; }
            set
            {
                if (string.Equals(_wifiName, value)) return;
                _wifiName = value;
                NotifyOfPropertyChange(() => WifiName);
            }
        }
        private string _wifiName;

        public string WifiPwd
        {
            get { return _wifiPwd; }
            set
            {
                if (string.Equals(_wifiPwd, value)) return;
                _wifiPwd = value;
                NotifyOfPropertyChange(() => WifiPwd);
            }
        }
        private string _wifiPwd;

        /// <summary>
        /// Starts as an empty list, and nothing in this class adds entries to it.
        /// </summary>
        public List<string> AllWifi
        {
            get { return _allWifi; }
            set { if (Equals(AllWifi, value)) return; _allWifi = value; NotifyOfPropertyChange(() => AllWifi); }
        }
        private List<string> _allWifi = new List<string>();

        public WifiSourceViewModel(IContainer container, RTKBaseSetting setting)
        {
            _container = container;
            WifiName = setting.BaseWifiName;
            WifiPwd = setting.BaseWifiPwd;
            this.DisplayName = "WIFI数据源";
        }

        /// <summary>
        /// SettingViewModel calls this when the dialog closes, and it copies both values even if
        /// they have not changed.
        /// </summary>
        public void Update(RTKBaseSetting setting)
        {
            setting.BaseWifiName = WifiName;
            setting.BaseWifiPwd = WifiPwd;
        }
    }

}
