// Stand-in for the host program's library HostShare (the maker's, can't be had here): the plug-in contract,
// the host's texts, its yes/no box and a plain stand-in for the connected aircraft.
using Component.GIS;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Imaging;

namespace HostShare
{
    public static class Tr
    {
        /// <summary>
        /// The host's texts by key.
        /// </summary>
        public static Dictionary<string, string> Texts { get; } = new Dictionary<string, string>();

        /// <summary>
        /// The host's text for a key, else the key.
        /// </summary>
        public static string Get(string key) => Texts.TryGetValue(key, out var text) ? text : key;
    }

    public enum InfoBoxResult { Yes, No }

    public class InfoBoxViewModel
    {
        public InfoBoxResult YesNo(string text)
        {
            return MessageBox.Show(text, "", MessageBoxButton.YesNo) == MessageBoxResult.Yes ? InfoBoxResult.Yes : InfoBoxResult.No;
        }
    }
}

namespace HostShare.Service
{
    public interface IPlugIn
    {
        string Title { get; }
        BitmapImage Logo { get; }
        object Tag { get; set; }
        /// <summary>
        /// The view model the host builds from its container and shows through its window manager.
        /// </summary>
        Type ViewMode { get; }
    }
}

namespace HostShare.UAV
{
    public class UAVAdmin
    {
        public Aircraft CurrUAV { get; set; }
    }

    /// <summary>
    /// Plain stand-in for the aircraft the host is connected to.
    /// </summary>
    public class Aircraft
    {
        public bool IsConnected { get; set; }
        public AbsPos Pos { get; set; }
        public Component.TPLink.TPLink Link { get; set; }
    }
}
