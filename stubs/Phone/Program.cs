// The phone, played headless for the Windows Phone SDK stand-in: starts Gallery Downloader on one
// UI thread and reads the user's commands from standard input, one a line. Not part of the app.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Advertising.Mobile.UI;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

internal static class Program
{
    private static PhoneApplicationPage Page => PhoneApplicationFrame.Current.Page;

    private static int Main(string[] args)
    {
        try
        {
            new GalleryDownloader.App();
            Run(() => PhoneApplicationService.Start(args.Length > 0 ? args[0] : "/MainPage.xaml"));
            string line;
            while ((line = Console.ReadLine()) != null)
                Run(() => Command(First(line), Rest(line)));
            Run(PhoneApplicationService.Close);
            return 0;
        }
        catch (Exception e)
        {
            Console.WriteLine("the app ended: " + e.Message);
            return 1;
        }
    }

    // Runs the action on the UI thread, then lets the UI settle.
    private static void Run(Action action)
    {
        Dispatcher.Current.BeginInvoke(action);
        while (Dispatcher.Pump(50)) { }
    }

    private static void Command(string command, string text)
    {
        switch (command)
        {
            case "type":
                if (Page.FindName(First(text)) is TextBox box)
                {
                    box.Text = Rest(text);
                    box.WriteBack("Text");
                }
                break;
            case "tap":
                ButtonBase button = Elements(Page, false).OfType<ButtonBase>().FirstOrDefault(b => b.Name == text || text.Equals(b.Content));
                ApplicationBarMenuItem item = BarItems().FirstOrDefault(i => i.Text == text);
                if (button != null)
                    button.Tap();
                else if (item != null)
                    item.Tap();
                else
                    Console.WriteLine("nothing to tap: " + text);
                break;
            case "swipe":
                foreach (Pivot pivot in Elements(Page, true).OfType<Pivot>())
                    pivot.SelectedIndex = (pivot.SelectedIndex + 1) % pivot.Items.Count;
                break;
            case "back":
                PhoneApplicationService.Back();
                break;
            case "start":
                PhoneApplicationService.Leave("start screen");
                break;
            case "tombstone":
                PhoneApplicationService.Tombstone();
                break;
            case "screen":
                Console.Write(Screen());
                break;
            case "wait":
                DateTime until = DateTime.Now.AddSeconds(30);
                while (!Screen().Contains(text) && DateTime.Now < until)
                    Dispatcher.Pump(50);
                break;
        }
    }

    private static string First(string line) => line.Split(' ')[0];

    private static string Rest(string line) => line.Substring(First(line).Length).TrimStart();

    // The page's elements, depth first; only those shown when visibleOnly is set.
    private static IEnumerable<FrameworkElement> Elements(FrameworkElement element, bool visibleOnly)
    {
        if (visibleOnly && (element.Visibility != Visibility.Visible || element is Popup { IsOpen: false }))
            yield break;
        yield return element;
        IEnumerable<FrameworkElement> kids = visibleOnly && element is Pivot pivot ? element.Kids.Skip(pivot.SelectedIndex).Take(1) : element.Kids;
        foreach (FrameworkElement shown in kids.ToList().SelectMany(k => Elements(k, visibleOnly)))
            yield return shown;
    }

    private static IEnumerable<ApplicationBarMenuItem> BarItems()
    {
        ApplicationBar bar = Page.ApplicationBar;
        return bar == null ? Enumerable.Empty<ApplicationBarMenuItem>() : bar.Buttons.Cast<ApplicationBarMenuItem>().Concat(bar.MenuItems.Cast<ApplicationBarMenuItem>());
    }

    private static string Screen()
    {
        if (PhoneApplicationService.Outside != null)
            return PhoneApplicationService.Outside + "\n";
        var screen = new StringBuilder();
        foreach (FrameworkElement element in Elements(Page, true))
        {
            string shown = element switch
            {
                TextBox t => "[" + t.Text + "]",
                TextBlock t => t.Text,
                CheckBox c => (c.IsChecked == true ? "[x] " : "[ ] ") + c.Content,
                ButtonBase b => "(" + b.Content + ")",
                Image i => i.Source is BitmapSource s && s.PixelWidth > 0 ? "image " + s.PixelWidth + "x" + s.PixelHeight : "image",
                ProgressBar p => p.IsIndeterminate ? "busy" : "idle",
                WebBrowser w => "browser " + w.Source,
                AdControl => "[ad]",
                Popup => "popup",
                PivotItem p => "pivot " + p.Header,
                _ => null
            };
            if (shown != null)
                screen.AppendLine((element.Name == null ? "" : element.Name + ": ") + shown);
        }
        if (BarItems().Any())
            screen.AppendLine("app bar: " + string.Join(" | ", BarItems().Select(i => i.Text)));
        return screen.ToString();
    }
}
