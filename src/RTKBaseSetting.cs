/*
 * Holds the plug-in configuration as strings plus one enum, stored in the executable's appSettings
 * under keys prefixed RTKBase:. Every new instance rereads the configuration in its constructor,
 * so one instance sees another's changes only if it is created after that Save. If loading throws,
 * SaveDefault sets the CORS source and port 8001 and writes every key back.
 */
using System;
using System.Configuration;

namespace RTKBase
{
    public class RTKBaseSetting
    {
        public RTKBaseSourceType SourceType { get; set; }

        public string CorsServerAddr { get; set; }

        public string CorsServerPort { get; set; }

        public string CorsUser { get; set; }

        public string CorsPwd { get; set; }

        public string CorsMountpint { get; set; }

        public string LocalIp { get; set; }

        public string BaseSerialPortName { get; set; }

        public string BaseSerialPortBaudRate { get; set; }

        public string BaseWifiName { get; set; }

        public string BaseWifiPwd { get; set; }

        /// <summary>
        /// Within Load, Enum.Parse is the shown call that throws on bad data, e.g. a name in the
        /// wrong case, since this overload is case-sensitive.
        /// </summary>
        public RTKBaseSetting()
        {
            try
            {
                Load();
            }
            catch (Exception)
            {
                SaveDefault();
            }
        }

        void SaveDefault()
        {
            SourceType = RTKBaseSourceType.CORS;
            CorsServerPort = "8001";
            Save();
        }

        public void Load()
        {
            BaseWifiName = ConfigurationManager.AppSettings["RTKBase:BaseWifiName"];
            BaseWifiPwd = ConfigurationManager.AppSettings["RTKBase:BaseWifiPwd"];
            BaseSerialPortName = ConfigurationManager.AppSettings["RTKBase:BaseSerialPortName"];
            BaseSerialPortBaudRate = ConfigurationManager.AppSettings["RTKBase:BaseSerialPortBaudRate"];
            CorsServerAddr = ConfigurationManager.AppSettings["RTKBase:CorsServerAddr"];
            CorsServerPort = ConfigurationManager.AppSettings["RTKBase:CorsServerPort"];
            CorsUser = ConfigurationManager.AppSettings["RTKBase:CorsUser"];
            CorsPwd = ConfigurationManager.AppSettings["RTKBase:CorsPwd"];
            CorsMountpint = ConfigurationManager.AppSettings["RTKBase:CorsMountpint"];
            LocalIp = ConfigurationManager.AppSettings["RTKBase:LocalIp"];
            // A missing SourceType key leaves the property at its default enum value. It is read last, so an
            // unknown name throws only after the other keys are loaded, and SaveDefault keeps them.
            var value = ConfigurationManager.AppSettings["RTKBase:SourceType"];
            if (value != null)
            {
                // A numeric string parses too, e.g. 7 becomes value 7 even if no member has it;
                // DoCmdStart then reaches its default case and does nothing.
                SourceType = (RTKBaseSourceType)Enum.Parse(typeof(RTKBaseSourceType), value);
            }
        }

        /// <summary>
        /// Writes all eleven keys, and each call below opens, saves and refreshes the configuration
        /// separately, so one Save costs eleven such cycles.
        /// </summary>
        public void Save()
        {
            AddUpdateSettings("RTKBase:SourceType", SourceType.ToString());
            AddUpdateSettings("RTKBase:BaseWifiName", BaseWifiName);
            AddUpdateSettings("RTKBase:BaseWifiPwd", BaseWifiPwd);
            AddUpdateSettings("RTKBase:BaseSerialPortName", BaseSerialPortName);
            AddUpdateSettings("RTKBase:BaseSerialPortBaudRate", BaseSerialPortBaudRate);
            AddUpdateSettings("RTKBase:CorsServerAddr", CorsServerAddr);
            AddUpdateSettings("RTKBase:CorsServerPort", CorsServerPort);
            AddUpdateSettings("RTKBase:CorsUser", CorsUser);
            AddUpdateSettings("RTKBase:CorsPwd", CorsPwd);
            AddUpdateSettings("RTKBase:CorsMountpint", CorsMountpint);
            AddUpdateSettings("RTKBase:LocalIp", LocalIp);
        }


        /// <summary>
        /// 保存配置。
        /// </summary>
        /// <param name="key">键</param>
        /// <param name="value">值</param>
        void AddUpdateSettings(string key, string value)
        {
            // Opens the executable's own configuration file rather than a per-user one, so values
            // apply to every user of that installation.
            System.Configuration.Configuration cfa = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            KeyValueConfigurationCollection cfc = cfa.AppSettings.Settings;
            if (cfc[key] == null)
            {
                //若不存在指定key的appsetting项则增加
                cfc.Add(key, value);
            }
            else
            {
                //修改appsetting项
                cfc[key].Value = value;
            }
            //保存配置
            cfa.Save(ConfigurationSaveMode.Modified);
            //从项目中加载最新的配置
            ConfigurationManager.RefreshSection(cfa.AppSettings.SectionInformation.Name);
        }
    }
}
