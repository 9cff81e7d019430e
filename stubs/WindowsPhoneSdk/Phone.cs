// Stand-in for the Windows Phone 7 SDK's Microsoft.Phone (frame, pages, browser, pivot, app bar,
// application service with the phone's lifecycle, tasks), XNA's Guide and MediaLibrary, the ad
// control and IsolatedStorageSettings. Driven by the phone stand-in in stubs/Phone. Not part of the app.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace System.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs
    {
        internal NavigationEventArgs(Uri uri) => Uri = uri;
        public Uri Uri { get; }
    }

    public class NavigatingCancelEventArgs : NavigationEventArgs
    {
        internal NavigatingCancelEventArgs(Uri uri) : base(uri) { }
    }

    public class NavigationFailedEventArgs : EventArgs { }

    public delegate void LoadCompletedEventHandler(object sender, NavigationEventArgs e);

    public class NavigationService
    {
        public void Navigate(Uri source) => PhoneApplicationFrame.Current.Navigate(source);
        public void GoBack() => PhoneApplicationFrame.Current.GoBack();
    }

    public class NavigationContext
    {
        public IDictionary<string, string> QueryString { get; } = new Dictionary<string, string>();
    }
}

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationFrame : FrameworkElement
    {
        internal static PhoneApplicationFrame Current;
        internal readonly List<PhoneApplicationPage> BackStack = new List<PhoneApplicationPage>();
        internal PhoneApplicationPage Page;

        public PhoneApplicationFrame() => Current = this;

        public event EventHandler<NavigationEventArgs> Navigated;
        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;

        /// <summary>
        /// This stub never raises NavigationFailed. A page that cannot be found or built throws
        /// inside the queued action, and Dispatcher.Pump hands that exception to
        /// Application.UnhandledException instead.
        /// </summary>
        public void Navigate(Uri source) => Dispatcher.BeginInvoke(() =>
        {
            PhoneApplicationPage page = Create(source.OriginalString);
            if (Page != null)
            {
                Leave(source);
                BackStack.Add(Page);
            }
            Show(page);
        });

        public void GoBack() => Dispatcher.BeginInvoke(() =>
        {
            PhoneApplicationPage page = BackStack.Last();
            BackStack.Remove(page);
            Leave(page.Uri);
            Show(page);
        });

        internal static PhoneApplicationPage Create(string uri)
        {
            string[] parts = uri.Split('?');
            XElement view = XElement.Load(Application.GetResourceStream(new Uri(parts[0], UriKind.Relative)).Stream);
            string type = (string)view.Attribute(XName.Get("Class", "http://schemas.microsoft.com/winfx/2006/xaml"));
            var page = (PhoneApplicationPage)Activator.CreateInstance(Application.Current.GetType().Assembly.GetType(type));
            page.Uri = new Uri(uri, UriKind.Relative);
            foreach (string[] pair in parts.Skip(1).SelectMany(q => q.Split('&')).Select(p => p.Split('=')))
                page.NavigationContext.QueryString[pair[0]] = Uri.UnescapeDataString(pair[1]);
            return page;
        }

        internal void Leave(Uri to)
        {
            // NavigatingCancelEventArgs has no Cancel here, so a page cannot stop the navigation
            // as it can on the phone.
            Page.OnNavigatingFrom(new NavigatingCancelEventArgs(to));
            Page.OnNavigatedFrom(new NavigationEventArgs(to));
        }

        internal void Show(PhoneApplicationPage page)
        {
            Page = page;
            var e = new NavigationEventArgs(page.Uri);
            page.OnNavigatedTo(e);
            Navigated?.Invoke(this, e);
            page.RaiseLoaded();
        }
    }

    public class PhoneApplicationPage : ContentControl
    {
        internal Uri Uri;
        /// <summary>
        /// State can be read at any time here, while the phone throws when a page touches it
        /// outside the span from OnNavigatedTo to OnNavigatedFrom.
        /// </summary>
        public IDictionary<string, object> State { get; } = new Dictionary<string, object>();
        public NavigationContext NavigationContext { get; } = new NavigationContext();
        public NavigationService NavigationService { get; } = new NavigationService();
        public ApplicationBar ApplicationBar { get; set; }
        protected internal virtual void OnNavigatedTo(NavigationEventArgs e) { }
        protected internal virtual void OnNavigatedFrom(NavigationEventArgs e) { }
        protected internal virtual void OnNavigatingFrom(NavigatingCancelEventArgs e) { }
        protected internal virtual void OnBackKeyPress(CancelEventArgs e) { }
    }

    public class WebBrowser : FrameworkElement
    {
        private readonly List<Uri> _history = new List<Uri>();
        private int _index = -1;
        private string _html = "";

        public Uri Source { get; private set; }
        public event EventHandler<NavigationEventArgs> Navigating;
        public event EventHandler<NavigationEventArgs> Navigated;
        public event LoadCompletedEventHandler LoadCompleted;

        public void Navigate(Uri uri)
        {
            _history.RemoveRange(_index + 1, _history.Count - _index - 1);
            _history.Add(uri);
            Load(++_index);
        }

        public string SaveToString() => _html;

        public object InvokeScript(string scriptName, params string[] args)
        {
            // Only eval of a history.go(n) call does anything here, and the result is always null.
            // A script without history.go(n) throws FormatException from int.Parse, unlike the
            // phone's browser, which runs any script and returns its value.
            int index = _index + int.Parse(Regex.Match(args[0], @"history\.go\((-?\d+)\)").Groups[1].Value);
            if (scriptName == "eval" && index >= 0 && index < _history.Count)
                Load(_index = index);
            return null;
        }

        private void Load(int index)
        {
            Uri uri = _history[index];
            Navigating?.Invoke(this, new NavigationEventArgs(uri));
            System.Windows.Threading.Dispatcher.Fetch(uri, body =>
            {
                // Navigated and LoadCompleted still follow when the fetch failed and the body is
                // empty; the phone's browser raises NavigationFailed in that case.
                Source = uri;
                _html = Encoding.UTF8.GetString(body);
                var e = new NavigationEventArgs(uri);
                Navigated?.Invoke(this, e);
                LoadCompleted?.Invoke(this, e);
            });
        }
    }

    public class Pivot : ItemsControl
    {
        public int SelectedIndex { get; set; }
    }

    public class PivotItem : ContentControl
    {
        public object Header { get; set; }
    }
}

namespace Microsoft.Phone.Shell
{
    public class LaunchingEventArgs : EventArgs { }
    public class DeactivatedEventArgs : EventArgs { }
    public class ClosingEventArgs : EventArgs { }

    public class ActivatedEventArgs : EventArgs
    {
        internal ActivatedEventArgs(bool preserved) => IsApplicationInstancePreserved = preserved;
        public bool IsApplicationInstancePreserved { get; }
    }

    public class ApplicationBar
    {
        public IList Buttons { get; } = new List<object>();
        public IList MenuItems { get; } = new List<object>();
    }

    public class ApplicationBarMenuItem
    {
        public string Text { get; set; }
        public event EventHandler Click;
        internal void Tap() => Click?.Invoke(this, EventArgs.Empty);
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem { }

    public class PhoneApplicationService
    {
        internal static readonly string Data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Phone");
        private static readonly string Tombstoned = Path.Combine(Data, "tombstone.xml");
        internal static string Outside;

        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        private static PhoneApplicationService Service => Application.Current.ApplicationLifetimeObjects.OfType<PhoneApplicationService>().First();
        private static PhoneApplicationFrame Frame => PhoneApplicationFrame.Current;

        internal static void Start(string uri)
        {
            if (!File.Exists(Tombstoned))
            {
                Service.Launching?.Invoke(Service, new LaunchingEventArgs());
                Frame.Navigate(new Uri(uri, UriKind.Relative));
                return;
            }
            string[] saved = File.ReadAllText(Tombstoned).Split('\n', 3);
            File.Delete(Tombstoned);
            var states = (List<Dictionary<string, object>>)Serializer(saved[0].Split('|', StringSplitOptions.RemoveEmptyEntries).Select(t => Type.GetType(t)))
                .ReadObject(XmlReader.Create(new StringReader(saved[2])));
            Service.Activated?.Invoke(Service, new ActivatedEventArgs(false));
            PhoneApplicationPage page = null;
            // Every page of the saved back stack is built at once here; the phone rebuilds a
            // tombstoned back-stack page only when the user goes back to it.
            foreach (var (pageUri, state) in saved[1].Split(' ').Zip(states))
            {
                if (page != null)
                    Frame.BackStack.Add(page);
                page = PhoneApplicationFrame.Create(pageUri);
                foreach (var pair in state)
                    page.State[pair.Key] = pair.Value;
            }
            Frame.Show(page);
        }

        internal static void Leave(string screen)
        {
            Frame.Leave(new Uri("app://external/"));
            Service.Deactivated?.Invoke(Service, new DeactivatedEventArgs());
            Outside = screen;
            Console.WriteLine(screen);
        }

        internal static void Back()
        {
            var e = new CancelEventArgs();
            if (Outside != null)
            {
                Outside = null;
                Service.Activated?.Invoke(Service, new ActivatedEventArgs(true));
                Frame.Show(Frame.Page);
                return;
            }
            Frame.Page.OnBackKeyPress(e);
            if (e.Cancel)
                return;
            if (Frame.BackStack.Count > 0)
                Frame.GoBack();
            else
            {
                Close();
                Environment.Exit(0);
            }
        }

        internal static void Tombstone()
        {
            List<PhoneApplicationPage> pages = Frame.BackStack.Append(Frame.Page).ToList();
            var types = pages.SelectMany(p => p.State.Values).Where(v => v != null).Select(v => v.GetType()).Distinct().ToList();
            var xml = new StringWriter();
            using (XmlWriter writer = XmlWriter.Create(xml))
                Serializer(types).WriteObject(writer, pages.Select(p => new Dictionary<string, object>(p.State)).ToList());
            Directory.CreateDirectory(Data);
            File.WriteAllText(Tombstoned, string.Join("|", types.Select(t => t.AssemblyQualifiedName)) + "\n"
                + string.Join(" ", pages.Select(p => p.Uri.OriginalString)) + "\n" + xml);
            Environment.Exit(0);
        }

        internal static void Close() => Service.Closing?.Invoke(Service, new ClosingEventArgs());

        private static DataContractSerializer Serializer(IEnumerable<Type> types) => new DataContractSerializer(typeof(List<Dictionary<string, object>>), types);
    }
}

namespace Microsoft.Phone.Tasks
{
    public class MarketplaceReviewTask
    {
        public void Show() => PhoneApplicationService.Leave("store: review page of this app");
    }

    public class EmailComposeTask
    {
        public string To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public void Show() => PhoneApplicationService.Leave("mail to: " + To + "\nsubject: " + Subject + "\n" + Body);
    }
}

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon { None }

    public static class Guide
    {
        // The store's answer: trial; only a test's own call may change it.
        public static bool IsTrialMode { get; internal set; } = true;

        /// <summary>
        /// This blocks on standard input and runs the callback before returning, where XNA's Guide
        /// returns at once and shows the box. A line that matches no button text gives null, as
        /// dismissing the box does on the phone.
        /// </summary>
        public static IAsyncResult BeginShowMessageBox(string title, string text, IEnumerable<string> buttons, int focusButton,
            MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            Console.WriteLine(title + " " + text + " [" + string.Join("/", buttons) + "]");
            int chosen = buttons.ToList().IndexOf(Console.ReadLine());
            Task<int?> result = Task.FromResult(chosen < 0 ? null : (int?)chosen);
            callback?.Invoke(result);
            return result;
        }

        public static int? EndShowMessageBox(IAsyncResult result) => ((Task<int?>)result).Result;
    }
}

namespace Microsoft.Xna.Framework.Media
{
    public class MediaLibrary
    {
        private static readonly string Hub = Path.Combine(PhoneApplicationService.Data, "Pictures");

        /// <summary>
        /// This returns nothing here, where XNA's SavePicture returns the saved Picture.
        /// </summary>
        public void SavePicture(string name, Stream source)
        {
            lock (Hub)
            {
                Directory.CreateDirectory(Hub);
                int n = 1;
                while (File.Exists(Path.Combine(Hub, name + "_" + n)))
                    n++;
                using (FileStream file = File.Create(Path.Combine(Hub, name + "_" + n)))
                    source.CopyTo(file);
            }
        }
    }
}

namespace Microsoft.Advertising.Mobile.UI
{
    public class AdControl : FrameworkElement { }
}

namespace System.IO.IsolatedStorage
{
    public class IsolatedStorageSettings
    {
        private const string File = "__ApplicationSettings";
        private static readonly DataContractSerializer Serializer = new DataContractSerializer(typeof(Dictionary<string, object>));
        private static IsolatedStorageSettings _applicationSettings;
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        private IsolatedStorageSettings()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                if (store.FileExists(File))
                    using (Stream stream = store.OpenFile(File, FileMode.Open))
                        _values = (Dictionary<string, object>)Serializer.ReadObject(stream);
        }

        public static IsolatedStorageSettings ApplicationSettings => _applicationSettings ??= new IsolatedStorageSettings();

        public object this[string key]
        {
            get => _values[key];
            set => _values[key] = value;
        }

        public bool Contains(string key) => _values.ContainsKey(key);
        public bool Remove(string key) => _values.Remove(key);

        /// <summary>
        /// Only an explicit Save writes the file here; the phone's settings are also saved when the
        /// app closes.
        /// </summary>
        public void Save()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (Stream stream = store.CreateFile(File))
                Serializer.WriteObject(stream, _values);
        }
    }
}
