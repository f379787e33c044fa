/*
 * Main screen that forwards base-station corrections to the connected aircraft. DoCmdStart builds
 * a client for the saved source type and starts it, and setting IsWorking to true enables a 500 ms
 * status timer and launches a background worker. That worker moves chunks from the client's Cache
 * to the aircraft link. Every stop path goes through IsWorking becoming false, which cancels the
 * worker and stops the client. Those paths are the stop command, a lost link seen by the timer,
 * removal of the serial device and closing the screen. Notices from the event aggregator are
 * appended to the StrMsg log.
 */
using Component;
using Component.Comm;
using Component.TPLink;
using Component.Tools;
using HostShare;
using HostShare.Service;
using HostShare.UAV;
using Stylet;
using StyletIoC;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace RTKBase
{
    /// <summary>
    /// 基站模式视图
    /// </summary>
    public class RTKBaseViewModel : Screen, IHandle<IPlugInEvent>
    {
        readonly IContainer _container;
        readonly IWindowManager _winManager;
        /// <summary>
        /// 是否正在功作中
        /// </summary>
        bool _isWorking;
        /// <summary>
        /// Side effects run only on an actual change: on enables the timer and starts the worker,
        /// off disables the timer, cancels the worker and stops the client. The four notifications
        /// run on every assignment, so command availability refreshes even when a failed start
        /// assigns false again.
        /// </summary>
        public bool IsWorking
        {
            get { return _isWorking; }
            set
            {
                if (_isWorking != value)
                {
                    SetAndNotify(ref _isWorking, value);
                    _refreshTmr.IsEnabled = _isWorking;
                    if (_isWorking)
                    {
                        StartSendRTCMToUav();
                    }
                    else
                    {
                        _tokenSource?.Cancel();
                        _baseClient?.Stop();
                    }
                }
                NotifyOfPropertyChange(() => CanDoCmdStart);
                NotifyOfPropertyChange(() => CanDoCmdStop);
                NotifyOfPropertyChange(() => CanDoCmdSetting);
                NotifyOfPropertyChange(() => IsWorking);
            }
        }


        /// <summary>
        /// Created up front so a stop before any start still has a token source to cancel; each
        /// start replaces it.
        /// </summary>
        CancellationTokenSource _tokenSource = new CancellationTokenSource();
        BaseClient _baseClient;

        string _strStatus1 = Tr.Get("RTKBaseType");
        public string StrStatus1
        {
            get { return _strStatus1; }
            set
            {
                if (string.Equals(_strStatus1, value, StringComparison.Ordinal))
                    return;

                _strStatus1 = value;
                NotifyOfPropertyChange(() => StrStatus1);
            }
        }
        string _strStatus2="数据统计";
        public string StrStatus2
        {
            get { return _strStatus2; }
            set
            {
                if (string.Equals(_strStatus2, value, StringComparison.Ordinal))
                    return;

                _strStatus2 = value;
                NotifyOfPropertyChange(() => StrStatus2);
            }
        }
        string _strStatus3 = "操作状态";
        public string StrStatus3
        {
            get { return _strStatus3; }
            set
            {
                if (string.Equals(_strStatus3, value, StringComparison.Ordinal))
                    return;

                _strStatus3 = value;
                NotifyOfPropertyChange(() => StrStatus3);
            }
        }

        string _strMsg = "信息输出";
        public string StrMsg
        {
            get { return _strMsg; }
            set
            {
                if (string.Equals(_strMsg, value, StringComparison.Ordinal))
                    return;

                _strMsg = value;
                NotifyOfPropertyChange(() => StrMsg);
            }
        }

        // 数据刷新定时器
        readonly DispatcherTimer _refreshTmr;

        public RTKBaseViewModel(IContainer container, IWindowManager winManager)
        {
            _winManager = winManager;
            _container = container;
            DisplayName = Tr.Get("RTKBase.Text");

            // 2.设置RTCM3.2数据源
            var settingVM = _container.Get<SettingViewModel>();
            StrStatus1 = Tr.Get("RTKBaseType") + "：" + settingVM.SelectedSourceType;

            _container.Get<IEventAggregator>().Subscribe(this);

            // Every 500 ms while working this shows accepted frames, received bytes and sent
            // bytes, e.g. RRS: 12 | 3400 | 3200. It also stops everything when the aircraft link
            // drops.
            _refreshTmr = new DispatcherTimer()
            {
                Interval = new TimeSpan(0, 0, 0, 0, 500)
            };
            _refreshTmr.Tick += delegate (object sender, EventArgs e)
            {
                if(_baseClient!=null)
                    StrStatus2 = $"RRS: {_baseClient.RcvPacketCount} | {_baseClient.ReceivedCount} | {_baseClient.SendCount}";
                // 如果数据发送过程中断开链接，则停止发送
                if (!_container.Get<UAVAdmin>().CurrUAV.IsConnected)
                {
                    StrMsg += $"[E]:{DateTime.Now} 联机已断开，终止数据发送\r\n";
                    // DoCmdStop clears IsWorking, which disables this timer, so the disconnect
                    // message is logged once.
                    DoCmdStop();
                }
            };
        }

        /// <summary>
        /// Hooks USB device changes to the loaded view so pulling the serial adapter ends the data
        /// flow.
        /// </summary>
        protected override void OnViewLoaded()
        {
            var view = View as RTKBaseView;
            var hooker = new USBWatcher(view!);
            hooker.ChangedEvent += OnDevChangedEvent;
            hooker.Start(view!);
        }

        void OnDevChangedEvent(string devName, bool isRemove)
        {
            // Acts only on removal while the serial source is active, matching when the saved port
            // name contains the removed device name as a substring.
            if (isRemove && _baseClient is BaseClientSerial && new RTKBaseSetting().BaseSerialPortName.Contains(devName))
            {
                StrMsg += $"[E]:{DateTime.Now} {devName}被移除, 修正数据终止！\r\n";
                DoCmdStop();
            }
        }

        /// <summary>
        /// Going through IsWorking cancels the worker and stops the client before the event
        /// subscription is dropped.
        /// </summary>
        protected override void OnClose()
        {
            IsWorking = false;

            _container.Get<IEventAggregator>().Unsubscribe(this);
        }

        /// <summary>
        /// Answering No keeps the screen open; any other answer defers to the base behaviour.
        /// </summary>
        public override Task<bool> CanCloseAsync()
        {
            // 询问确认退出
            if (_container.Get<InfoBoxViewModel>().YesNo($"{Tr.Get("ConfirmExit")}?") == InfoBoxResult.No)
            {
                return Task.FromResult(false);
            }
            return base.CanCloseAsync();
        }

        /// <summary>
        /// A fresh token source per start lets a stop cancel only the current worker; the task runs
        /// on the thread pool.
        /// </summary>
        void StartSendRTCMToUav()
        {
            _tokenSource = new CancellationTokenSource();
            var token = _tokenSource.Token;
            var task = new Task(() => DoSendWorker(token), token);
            task.Start();
        }
        /// <summary>
        /// Captures the aircraft link once when it starts. It wakes every 50 ms and sends at most
        /// one queued chunk per pass, so 100-byte chunks cap the rate near 20 chunks or 2000 bytes
        /// a second. SendCount adds the bytes handed to the link.
        /// </summary>
        void DoSendWorker(CancellationToken token)
        {
            TPLink plink = _container.Get<UAVAdmin>().CurrUAV.Link;
            while (!token.IsCancellationRequested)
            {
                Thread.Sleep(50);
                if (_baseClient.Cache.TryDequeue(out byte[] data))
                {
                    if (data != null && data.Length != 0)
                    {
                        plink.SendCmdRtcmUpdate(data);
                        _baseClient.SendCount += data.Length;
                    }
                }
            }
        }

        public bool CanDoCmdStart
        {
            get { return !IsWorking; }
        }


        /// <summary>
        /// Stops any previous client and requires a connected aircraft, then builds the client for
        /// the saved source type and starts it with the aircraft's position.
        /// </summary>
        public void DoCmdStart()
        {
            // 关闭上一次策略
            if (_baseClient != null)
            {
                _baseClient.Stop();
            }

            var admin = _container.Get<UAVAdmin>();
            if (admin.CurrUAV?.IsConnected != true)
            {
                StrMsg += $"[E]:{Tr.Get("IsNotConnected")}\r\n";
                return;
            }
            // 1. 选择基站数据源，从配置文件获取
            var rtkSource = new RTKBaseSetting();
            switch (rtkSource.SourceType)
            {
                case RTKBaseSourceType.CORS:
                    _baseClient = new BaseClientCors();
                    StrStatus1 = Tr.Get("RTKBaseType") + ": CORS";
                    break;
                case RTKBaseSourceType.COM:
                    _baseClient = new BaseClientSerial();
                    StrStatus1 = Tr.Get("RTKBaseType") + ": COM";
                    break;
                case RTKBaseSourceType.WIFI:
                    _baseClient = new BaseClientWifi();
                    StrStatus1 = Tr.Get("RTKBaseType") + ": WIFI";
                    break;
                // An unlisted source type returns without a log line, leaving the previous,
                // already stopped client in place.
                default:
                    return;
            }

            // Assigning true starts the send worker through the IsWorking setter; false leaves
            // everything idle.
            IsWorking = _baseClient.Start(admin.CurrUAV.Pos);
            if (IsWorking==false)
            {
                StrMsg += $"[E]:{ DateTime.Now} 启动失败\r\n";
                return;
            }
            StrMsg += $"[I]:{DateTime.Now} 启动成功\r\n";
        }

        public bool CanDoCmdStop
        {
            get { return IsWorking; }
        }
        /// <summary>
        /// Stops the client, then clearing IsWorking cancels the worker; the stop message is logged
        /// even when nothing was running.
        /// </summary>
        public void DoCmdStop()
        {
            if (_baseClient != null)
            {
                _baseClient.Stop();
            }
            IsWorking = false;
            StrMsg += $"[I]:{DateTime.Now} 停止发送\r\n";
        }
        public bool CanDoCmdSetting
        {
            get { return !IsWorking; }
        }
        /// <summary>
        /// The dialog is modal, so the status line is updated from the choice made once it closes.
        /// </summary>
        public void DoCmdSetting()
        {
            var view = _container.Get<SettingViewModel>();
            _winManager.ShowDialog(view);
            // 2.设置RTCM3.2数据源
            StrStatus1 = Tr.Get("RTKBaseType") + "：" + view.SelectedSourceType;
        }

        /// <summary>
        /// Only NoticeEvent is handled, and only levels 0, 1 and 2 produce a log line; any other
        /// level is ignored.
        /// </summary>
        public void Handle(IPlugInEvent evt)
        {
            var e = evt as NoticeEvent;
            if (e != null)
            {
                if (e.Level == 0)
                {
                    StrMsg += "[I]:" + e.Msg + "\r\n";
                }
                else if (e.Level == 1)
                {
                    StrMsg += "[W]:" + e.Msg + "\r\n";
                }
                else if (e.Level == 2)
                {
                    StrMsg += "[E]:" + e.Msg + "\r\n";
                }
            }
        }
    }
}
