// The example host: plays the part of the ground-station program that loads RTKBase (that program can't be had
// here). It registers what the plug-in takes from the host's container, lists the plug-in with its logo and title,
// and opens its view model through the window manager.
using Component.GIS;
using Component.TPLink;
using HostShare;
using HostShare.UAV;
using RTKBase;
using Stylet;
using StyletIoC;
using System;
using System.Windows;
using System.Windows.Controls;

static class Program
{
    [STAThread]
    static void Main()
    {
        var app = new Application();
        var container = new Container();
        container.Register<IEventAggregator>(new EventAggregator());
        container.Register<IWindowManager>(new WindowManager());
        container.Register(new InfoBoxViewModel());
        container.Register(new UAVAdmin
        {
            CurrUAV = new Aircraft { IsConnected = true, Pos = new AbsPos { Lat = 31.2304, Lng = 121.4737 }, Link = new TPLink() }
        });
        Tr.Texts["RTKBase.Text"] = "RTK基站";

        var plugIn = new PlugIn();
        var entry = new Button
        {
            Content = new StackPanel { Children = { new Image { Source = plugIn.Logo, Width = 32 }, new TextBlock { Text = plugIn.Title } } },
            Margin = new Thickness(16)
        };
        entry.Click += (s, e) => container.Get<IWindowManager>().ShowDialog(container.Get(plugIn.ViewMode));
        app.Run(new Window { Title = "Host", Content = entry, Width = 240, Height = 180 });
    }
}
