/*
 * A settings dialog conductor that owns one view model for each data source and shows one of them
 * at a time. The constructor loads an RTKBaseSetting, hands it to each child, and activates the
 * child that matches the stored SourceType. DoCmdSourceTypeChanged switches the active child when
 * the selection changes. On close, a fresh RTKBaseSetting is filled by each child's Update, the
 * chosen source type is written into it, and it is saved.
 */
using System;
using System.Collections.Generic;
using Stylet;
using StyletIoC;
using HostShare;

namespace RTKBase
{
    public class SettingViewModel : Conductor<IScreen>.Collection.OneActive
    {
        private readonly IContainer _container;
        private readonly IWindowManager _winManager;

        public List<string> AllSourceType { get { return _allSourceType; } set { if (Equals(AllSourceType, value)) return; _allSourceType = value; NotifyOfPropertyChange(() => AllSourceType); } }
        /// <summary>
        /// Order matters here: positions 0, 1 and 2 map to CORS, COM and WIFI, both in the
        /// constructor and in OnClose.
        /// </summary>
        private List<string> _allSourceType = new List<string> { "CORS站", "基站串口", "基站WIFI" };

        public string SelectedSourceType
        {
            get { return _selectedSourceType; }
            set
            {
                if (string.Equals(_selectedSourceType, value)) return;
                _selectedSourceType = value;
                NotifyOfPropertyChange(() => SelectedSourceType);
            }
        }
        private string _selectedSourceType = "CORS站";

        public CorsSourceViewModel CorsSourceVM { get { return _corsSourceVM; } set { if (Equals(_corsSourceVM, value)) return; _corsSourceVM = value;NotifyOfPropertyChange(() => CorsSourceVM); } }
        private CorsSourceViewModel _corsSourceVM;

        public WifiSourceViewModel WifiSourceVM { get { return _wifiSourceVM; } set { if (Equals(_wifiSourceVM, value)) return; _wifiSourceVM = value;NotifyOfPropertyChange(() => WifiSourceVM); } }
        private WifiSourceViewModel _wifiSourceVM;

        public SerialSourceViewModel SerialSourceVM { get { return _serialSourceVM; } set { if (Equals(_serialSourceVM, value)) return; _serialSourceVM = value; NotifyOfPropertyChange(() => SerialSourceVM); } }
        private SerialSourceViewModel _serialSourceVM;

        public SettingViewModel(IContainer container, IWindowManager winManager)
        {
            _winManager = winManager;
            _container = container;
            RTKBaseSetting setting = new RTKBaseSetting();
            CorsSourceVM = new CorsSourceViewModel(container, setting);
            SerialSourceVM = new SerialSourceViewModel(container, setting);
            WifiSourceVM = new WifiSourceViewModel(container, setting);
            // Adding the children to Items lets the conductor switch between them with
            // ActivateItem.
            this.Items.Add(CorsSourceVM);
            this.Items.Add(WifiSourceVM);
            this.Items.Add(SerialSourceVM);
            // Example: a stored WIFI (2) selects the third entry, and a value outside 0 to 2
            // throws.
            SelectedSourceType = AllSourceType[(int)setting.SourceType];
            // The setter only raises a notification, so the matching child has to be activated
            // explicitly here.
            DoCmdSourceTypeChanged();
            this.DisplayName = Tr.Get("RTKBase.Text") + "-" + Tr.Get("Setting");
        }

        public void DoCmdSourceTypeChanged()
        {
            // A selection that matches none of the entries leaves the current child active.
            if(SelectedSourceType == AllSourceType[0])
            {
                ActivateItem(CorsSourceVM);
            }
            else if (SelectedSourceType == AllSourceType[1])
            {
                ActivateItem(SerialSourceVM);
            }
            else if (SelectedSourceType == AllSourceType[2])
            {
                ActivateItem(WifiSourceVM);
            }
        }

        protected override void OnClose()
        {
            // Each child writes its own fields into the new setting object, so all three calls run
            // before Save.
            RTKBaseSetting setting = new RTKBaseSetting();
            SerialSourceVM.Update(setting);
            WifiSourceVM.Update(setting);
            CorsSourceVM.Update(setting);
            // If the selection matches no entry, SourceType keeps the value the new setting object
            // started with.
            if(SelectedSourceType == AllSourceType[0])
            {
                setting.SourceType = RTKBaseSourceType.CORS;
            }
            else if (SelectedSourceType == AllSourceType[1])
            {
                setting.SourceType = RTKBaseSourceType.COM;
            }
            else if (SelectedSourceType == AllSourceType[2])
            {
                setting.SourceType = RTKBaseSourceType.WIFI;
            }
            setting.Save();

            // The base close runs only after the setting has been saved.
            base.OnClose();
        }
    }
}
