/*
 * Backs the CORS data-source settings screen. The constructor lists the machine's IPv4 addresses
 * and copies the saved settings into bindable properties. It writes repaired values for local IP,
 * port and mountpoint back into the settings, saves them, and shows the aircraft position when
 * connected. Update copies the edited properties into a settings object without saving it, and
 * DoCmdGetMountPoints asks the caster for its mountpoint list to replace the choices. Each setter
 * raises a change notification only when the value actually changes.
 */
using RTKBase.Ntrip;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace RTKBase
{
    public class CorsSourceViewModel : Stylet.Screen
    {
        NtripClient _ntripClient;
        /// <summary>
        /// 服务地址
        /// </summary>
        string _strServerAddr = "rtd.ntrip.qxwz.com";
        /// <summary>
        /// The field default lasts only until the constructor assigns the saved address, which
        /// replaces it even when the saved value is null.
        /// </summary>
        public string StrServerAddr
        {
            get { return _strServerAddr; }
            set
            {
                if (string.Equals(_strServerAddr, value, StringComparison.Ordinal))
                    return;

                _strServerAddr = value;
                NotifyOfPropertyChange(() => StrServerAddr);
            }
        }
        /// <summary>
        /// 服务端口
        /// </summary>
        int _serverPort =8001;

        public int ServerPort
        {
            get { return _serverPort; }
            set
            {
                if (_serverPort == value)
                    return;

                _serverPort = value;
                NotifyOfPropertyChange(() => ServerPort);
            }
        }
        /// <summary>
        /// 用户名
        /// </summary>
        string _strUserName = "YOUR_NTRIP_USER";
        /// <summary>
        /// Likewise overwritten by the saved user name in the constructor; the same holds for the
        /// password below.
        /// </summary>
        public string StrUserName
        {
            get { return _strUserName; }
            set
            {
                if (string.Equals(_strUserName, value, StringComparison.Ordinal))
                    return;

                _strUserName = value;
                NotifyOfPropertyChange(() => StrUserName);
            }
        }
        /// <summary>
        /// 密码
        /// </summary>
        string _strPassword = "YOUR_NTRIP_PASSWORD";
        public string StrPassword
        {
            get { return _strPassword; }
            set
            {
                if (string.Equals(_strPassword, value, StringComparison.Ordinal))
                    return;

                _strPassword = value;
                NotifyOfPropertyChange(() => StrPassword);
            }
        }
        /// <summary>
        /// 当前位置
        /// </summary>
        string _strLocation;
        public string StrLocation
        {
            get { return _strLocation; }
            set
            {
                if (string.Equals(_strLocation, value, StringComparison.Ordinal))
                    return;

                _strLocation = value;
                NotifyOfPropertyChange(() => StrLocation);
            }
        }

        /// <summary>
        /// 挂载点
        /// </summary>
        ObservableCollection<string> _mountPoints = new ObservableCollection<string>()
        {
            "RTCM32_GGB"
        };
        /// <summary>
        /// The setter compares references, so assigning the same collection does nothing while a
        /// different collection with equal contents still notifies.
        /// </summary>
        public ObservableCollection<string> MountPoints
        {
            get { return _mountPoints; }
            set
            {
                if (object.Equals(MountPoints, value))
                    return;

                _mountPoints = value;
                NotifyOfPropertyChange(() => MountPoints);
            }
        }

        /// <summary>
        /// Default mountpoint, and also the name DoCmdGetMountPoints tries to reselect after a
        /// refresh.
        /// </summary>
        string _selectedMountPoint = "RTCM32_GGB";
        public string SelectedMountPoint
        {
            get { return _selectedMountPoint; }
            set
            {
                if (string.Equals(_selectedMountPoint, value, StringComparison.Ordinal))
                    return;

                _selectedMountPoint = value;
                NotifyOfPropertyChange(() => SelectedMountPoint);
            }
        }

        ObservableCollection<string> _localIPs;
        public ObservableCollection<string> LocalIPs
        {
            get { return _localIPs; }
            set
            {
                if (object.Equals(LocalIPs, value))
                    return;

                _localIPs = value;
                NotifyOfPropertyChange(() => LocalIPs);
            }
        }

        string _selectedLocalIP;
        public string SelectedLocalIP
        {
            get { return _selectedLocalIP; }
            set
            {
                if (string.Equals(_selectedLocalIP, value, StringComparison.Ordinal))
                    return;

                _selectedLocalIP = value;
                NotifyOfPropertyChange(() => SelectedLocalIP);
            }
        }

        /// <summary>
        /// The IP and port are settled first, then the text fields, then the mountpoint, and a
        /// single Save at the end persists every repaired value.
        /// </summary>
        public CorsSourceViewModel(StyletIoC.IContainer container, RTKBaseSetting setting)
        {
            // 获取本机的IP地址
            var ipHosts = Dns.GetHostEntry(Dns.GetHostName());
            // Only IPv4 addresses are offered; IPv6 entries of the host are dropped.
            IEnumerable<string> ips = from ip in ipHosts.AddressList where ip.AddressFamily == AddressFamily.InterNetwork select ip.ToString();
            LocalIPs = new ObservableCollection<string>(ips);
            StrServerAddr = setting.CorsServerAddr;
            // A saved IP that is still present is kept; otherwise the first address is chosen and
            // written back. With no IPv4 address at all, SelectedLocalIP stays null and the
            // setting is left as it was.
            if (LocalIPs.FirstOrDefault(o=>o==setting.LocalIp)!=null)
            {
                SelectedLocalIP = setting.LocalIp;
            }
            else if (LocalIPs.Count() > 0)
            {
                SelectedLocalIP = LocalIPs[0];
                setting.LocalIp = LocalIPs[0];
            }

            // A missing or non-numeric saved port, e.g. empty or abc, falls back to 8001 and the
            // setting is repaired to the string 8001.
            if (int.TryParse( setting.CorsServerPort,out int port))
            {
                ServerPort = port;
            }
            else
            {
                ServerPort = 8001;
                setting.CorsServerPort = $"{ServerPort}";
            }

            StrServerAddr = setting.CorsServerAddr;
            StrUserName = setting.CorsUser;
            StrPassword = setting.CorsPwd;
            DisplayName = "CORS站数据源";

            // An empty saved mountpoint takes the view's default; a non-empty one is selected even
            // if MountPoints does not contain it.
            if (string.IsNullOrEmpty(setting.CorsMountpint) )
            {
                setting.CorsMountpint =SelectedMountPoint;
            }
            else
            {
                SelectedMountPoint = setting.CorsMountpint;
            }

            setting.Save();

            // Position text is filled only for a connected aircraft; otherwise StrLocation stays
            // null.
            var admin = container.Get<HostShare.UAV.UAVAdmin>();
            // 当前为联网状态，获取 当前位置信息显示
            if (admin.CurrUAV?.IsConnected == true)
            {
                StrLocation = $"{admin.CurrUAV!.Pos}";
            }
        }


        /// <summary>
        /// Copies every edited value into the given object; nothing is persisted until Save is
        /// called on it.
        /// </summary>
        public void Update(RTKBaseSetting setting)
        {
            setting.CorsServerAddr = StrServerAddr;
            setting.CorsServerPort = $"{ServerPort}";
            setting.CorsUser = StrUserName;
            setting.CorsPwd = StrPassword;
            setting.LocalIp = SelectedLocalIP;
            setting.CorsMountpint = SelectedMountPoint;
        }


        /// <summary>
        /// 获取可用挂载点
        /// </summary>
        public void DoCmdGetMountPoints()
        {
            // Closes any client left from an earlier query before replacing it.
            _ntripClient?.Close();
            // Uses the values currently on screen, not the saved ones, and passes no local IP.
            _ntripClient = new NtripClient(StrServerAddr, ServerPort, StrUserName, StrPassword, null);
            var mps = _ntripClient.GetMountpoint();
            // A null or empty reply keeps the existing list and selection. After a non-empty reply
            // the selection becomes RTCM32_GGB if listed, otherwise null.
            if (mps != null && mps.Count > 0)
            {
                MountPoints.Clear();
                foreach (var item in mps)
                {
                    MountPoints.Add(item.Name);
                }
                SelectedMountPoint = MountPoints.FirstOrDefault(o => o == "RTCM32_GGB");
            }
            // The client serves only this query and is closed again before returning.
            _ntripClient.Close();
        }

    }
}
