// Stand-in for Silverlight for Windows Phone's System.Windows (Windows Phone 7 SDK): a headless
// element tree and the one UI thread's queue, driven by the phone stand-in in stubs/Phone. Not
// part of the app.
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Windows.Resources;
using System.Windows.Threading;
using System.Xml.Linq;

namespace System.Windows
{
    public class Application
    {
        public Application() => Current = this;

        public static Application Current { get; private set; }
        public UIElement RootVisual { get; set; }
        public IList ApplicationLifetimeObjects { get; } = new List<object>();
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public static void LoadComponent(object component, Uri resourceLocator) =>
            Xaml.Fill(component, XElement.Load(GetResourceStream(resourceLocator).Stream), component);

        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            string path = uriResource.OriginalString.TrimStart('/');
            Assembly assembly = Current.GetType().Assembly;
            int component = path.IndexOf(";component/");
            if (component >= 0)
            {
                assembly = Assembly.Load(path.Substring(0, component));
                path = path.Substring(component + 11);
            }
            Stream stream = assembly.GetManifestResourceStream(path);
            return stream == null ? null : new StreamResourceInfo { Stream = stream };
        }

        internal bool Handle(Exception exception)
        {
            var e = new ApplicationUnhandledExceptionEventArgs { ExceptionObject = exception };
            UnhandledException?.Invoke(this, e);
            return e.Handled;
        }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public Exception ExceptionObject { get; internal set; }
        public bool Handled { get; set; }
    }

    public enum Visibility { Visible, Collapsed }

    public enum MessageBoxResult { None, OK, Yes, No }

    public class RoutedEventArgs : EventArgs { }

    public class ExceptionRoutedEventArgs : RoutedEventArgs { }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            // This prints the text and returns OK at once, where the phone blocks until the user
            // dismisses the box.
            Console.WriteLine("message: " + messageBoxText);
            return MessageBoxResult.OK;
        }
    }

    public class DataTemplate
    {
        internal XElement Content;
        internal object Root;
    }

    public class UIElement
    {
        public Visibility Visibility { get; set; }
    }

    public class FrameworkElement : UIElement
    {
        private object _dataContext;
        internal FrameworkElement Parent;
        internal readonly List<FrameworkElement> Kids = new List<FrameworkElement>();
        internal readonly List<Binding> Bindings = new List<Binding>();

        public string Name { get; set; }
        public Dispatcher Dispatcher => Dispatcher.Current;
        public event EventHandler<RoutedEventArgs> Loaded;

        public object DataContext
        {
            get => _dataContext ?? Parent?.DataContext;
            set
            {
                _dataContext = value;
                Rebind();
            }
        }

        public object FindName(string name) => Name == name ? this : Kids.Select(k => k.FindName(name)).FirstOrDefault(k => k != null);

        internal void RaiseLoaded() => Loaded?.Invoke(this, new RoutedEventArgs());

        // The user changed the property: its two-way bindings write it back.
        internal void WriteBack(string property) => Bindings.Where(b => b.Property.Name == property).ToList().ForEach(b => b.WriteBack());

        private void Rebind()
        {
            Bindings.ForEach(b => b.Refresh());
            Kids.Where(k => k._dataContext == null).ToList().ForEach(k => k.Rebind());
        }
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        public Stream Stream { get; internal set; }
    }
}

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        internal static readonly Dispatcher Current = new Dispatcher();
        private static readonly BlockingCollection<Action> Queue = new BlockingCollection<Action>();
        private static readonly HttpClient Http = new HttpClient(new HttpClientHandler { UseProxy = false });
        private static int _fetching;

        /// <summary>
        /// This returns nothing here, where Silverlight's BeginInvoke returns a
        /// DispatcherOperation. Queued actions run only when Pump is called, on the calling thread.
        /// </summary>
        public void BeginInvoke(Action a) => Queue.Add(a);

        // Runs the next action, waiting up to ms for one; false when none came and no fetch is
        // under way. What the action throws goes to Application.UnhandledException.
        internal static bool Pump(int ms)
        {
            if (!Queue.TryTake(out Action action, ms))
                return _fetching > 0;
            try
            {
                action();
            }
            catch (Exception e)
            {
                if (!Application.Current.Handle(e))
                    throw;
            }
            return true;
        }

        // Fetches the address over HTTP and hands its body (empty when that failed) to done on
        // the UI thread.
        internal static async void Fetch(Uri uri, Action<byte[]> done)
        {
            Interlocked.Increment(ref _fetching);
            byte[] body;
            try
            {
                body = await (await Http.GetAsync(uri)).Content.ReadAsByteArrayAsync();
            }
            catch (Exception)
            {
                body = new byte[0];
            }
            Current.BeginInvoke(() => done(body));
            Interlocked.Decrement(ref _fetching);
        }
    }
}
