/*
 * Turns one semicolon-separated STR line of an NTRIP source table into a read-only record
 * describing a data stream. The constructor does all the work. It splits the line and maps each
 * field by its fixed position, so a line needs at least 18 fields, and a field that cannot be
 * parsed as the enum, number or char expected there throws. The format-details field is also
 * broken into per-message rate entries, which are stored in DataRate. After construction, NetWork
 * is the only property that can still be set from outside.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace RTKBase.Ntrip
{
    /// <summary>
    /// Enum.Parse matches these names exactly, so the first field of a line must read STR, CAS or
    /// NET.
    /// </summary>
    public enum STRType { STR, CAS, NET }
    /// <summary>
    /// The source table gives this as a digit, and Enum.Parse maps 0, 1 and 2 to these members in
    /// order.
    /// </summary>
    public enum CarrierPhaseData { None, SingleFrequency, DoubleFrequency }
    /// <summary>
    /// A field value of 0 maps to SingleBase and 1 maps to NetWork.
    /// </summary>
    public enum Solution { SingleBase, NetWork }

    /// <summary>
    /// 表11 SOURCETABLE 类别3数据流清单使用的参数
    /// </summary>
    public class Mountpoint
    {
        /// <summary>
        /// 记录类型类别格式:STR
        /// </summary>
        public STRType STR { get; private set; }

        /// <summary>
        /// 数据流名称(如:RTCM_2 3)
        /// 数据流格式:(参见节8.4.1“源列表项”)
        /// </summary>
        public string Name { get; private set; }

        
        /// <summary>
        /// 用于识别数据流的字符串(如:RTCM 2.3)
        /// 标识格式:(参见节8.4.1 ' ' Sourcetable项)
        /// </summary>
        public string Identifier { get; private set; }

        /// <summary>
        /// 流数据格式(RTCM2、RTCM3、原始格式等)
        /// </summary>
        public string DifferenceDataType { get; private set; }

        /// <summary>
        /// 载波相位数据:0、1或2
        /// (偶尔18强制执行一个服务器才能使用)
        /// </summary>
        public CarrierPhaseData CarrierPhase { get; private set; }

        /// <summary>
        /// GNSS数据:0或者多个单个字符,如G，R，E，S，B，M等
        /// </summary>
        public string GNSS { get; private set; }

        /// <summary>
        /// 数据流连接的网络标识
        /// </summary>
        public string NetWork { get; set; }

        /// <summary>
        /// 国家代码
        /// </summary>
        public string Country { get; private set; }

        /// <summary>
        /// 参考站纬度，0NMEA数据不常见
        /// </summary>
        public double Lat { get; private set; }

        /// <summary>
        /// 参考站经度，0NMEA数据不常见
        /// </summary>
        public double Lng { get; private set; }

        /// <summary>
        /// 是否需要NMEA数据,N/A,1/false
        /// </summary>
        public bool IsSentNMEA { get; private set; }

        /// <summary>
        /// 基站类型或者是网络解,N/A, 1/true
        /// </summary>
        public Solution BaseType { get; private set; }

        /// <summary>
        /// 数据流名称
        /// </summary>
        public string StreamName { get; private set; }

        /// <summary>
        /// 数据压缩方式:Y/N
        /// </summary>
        public string Compress { get; private set; }

        /// <summary>
        /// 访问级别:B/D/N
        /// </summary>
        public char Access { get; private set; }

        /// <summary>
        /// Y/N
        /// </summary>
        public bool Fee { get; private set; }

        /// <summary>
        /// 预期的比特率N/A
        /// </summary>
        public int Rate { get; private set; }

        /// <summary>
        /// 数据率，对于多流解的优先级应该高于比特率
        /// 格式:模数信息，后跟每小时字节数信息
        /// </summary>
        public List<Dictionary<string, int>> DataRate { get; private set; } = new List<Dictionary<string, int>>();

        /// <summary>
        /// 从STR行解析出mountpoint信息
        /// </summary>
        /// <param name="strOriginal"></param>
        public Mountpoint(string strOriginal)
        {
            // Empty fields are kept by Split, so the positions stay fixed even when a value is
            // blank.
            var strCategory = strOriginal.Split(';');
            this.STR = (STRType) Enum.Parse(typeof(STRType), strCategory[0]);
            this.Name = strCategory[1];
            this.Identifier = strCategory[2];
            this.DifferenceDataType = strCategory[3];
            // Example: the field "1004(1),1005(10),1012" gives the entries {1004:1}, {1005:10} and
            // {1012:0}, one dictionary for each message.
            string[] dataRate = strCategory[4].Split(',');
            foreach (var item in dataRate)
            {
                // A trailing comma produces an empty item, which is skipped so that no blank key
                // is added.
                if (string.IsNullOrEmpty(item))
                    continue;
                Dictionary<string, int> rateBytes = new Dictionary<string, int>();
                var str = "\\((\\w+)\\)";
                // 未给出速率的电文类型记为0
                string mode = item.Contains("(") ? item.Substring(0, item.IndexOf("(")) : item;
                // The group captures the word characters inside the parentheses, and
                // Convert.ToInt32 throws if they are not digits.
                Match m = Regex.Match(item, str, RegexOptions.IgnoreCase);
                rateBytes.Add(mode, m.Success ? Convert.ToInt32(m.Groups[1].Value) : 0);
                this.DataRate.Add(rateBytes);
            }
            this.CarrierPhase = (CarrierPhaseData) Enum.Parse(typeof(CarrierPhaseData), strCategory[5]);
            this.GNSS = strCategory[6];
            this.NetWork = strCategory[7];
            this.Country = strCategory[8];
            this.Lat = Convert.ToDouble(strCategory[9]);
            this.Lng = Convert.ToDouble(strCategory[10]);
            // Only the exact text "1" counts as true, and any other value gives false.
            this.IsSentNMEA = (strCategory[11] == "1");
            this.BaseType = (Solution) Enum.Parse(typeof(Solution), strCategory[12]);
            this.StreamName = strCategory[13];
            this.Compress = strCategory[14];
            // Convert.ToChar(string) needs exactly one character, so an empty or longer field
            // throws.
            this.Access = Convert.ToChar(strCategory[15]);
            // Only "Y" sets Fee, and "N" or anything else leaves it false.
            this.Fee = (strCategory[16] == "Y");
            // The last field read, and it must hold an integer string.
            this.Rate = Convert.ToInt32(strCategory[17]);
        }
    }
}
