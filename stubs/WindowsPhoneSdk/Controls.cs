// Stand-in for Silverlight for Windows Phone's controls and bitmaps (Windows Phone 7 SDK):
// headless, no layout or rendering. Not part of the app.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using SkiaSharp;

namespace System.Windows.Controls
{
    public class StackPanel : FrameworkElement
    {
        /// <summary>
        /// Children is a plain list here with no link to Kids. Elements added to it stay outside
        /// the tree that FindName and DataContext walk; in Silverlight they are the panel's visual
        /// children.
        /// </summary>
        public IList Children { get; } = new List<object>();
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
    }

    public class TextBox : FrameworkElement
    {
        public string Text { get; set; }
    }

    public class ProgressBar : FrameworkElement
    {
        public bool IsIndeterminate { get; set; }
    }

    public class ContentControl : FrameworkElement
    {
        public object Content { get; set; }
    }

    public class ButtonBase : ContentControl
    {
        public event EventHandler<RoutedEventArgs> Click;
        internal virtual void Tap() => Click?.Invoke(this, new RoutedEventArgs());
    }

    public class Button : ButtonBase { }

    public class HyperlinkButton : ButtonBase { }

    public class CheckBox : ButtonBase
    {
        public bool? IsChecked { get; set; }

        internal override void Tap()
        {
            IsChecked = IsChecked != true;
            WriteBack("IsChecked");
            base.Tap();
        }
    }

    public class Image : FrameworkElement
    {
        private BitmapSource _source;

        public event EventHandler<RoutedEventArgs> ImageOpened;
        public event EventHandler<ExceptionRoutedEventArgs> ImageFailed;

        public BitmapSource Source
        {
            get { return _source; }
            set
            {
                _source = value;
                (value as BitmapImage)?.Load(opened =>
                {
                    if (opened)
                        ImageOpened?.Invoke(this, new RoutedEventArgs());
                    else
                        ImageFailed?.Invoke(this, new ExceptionRoutedEventArgs());
                });
            }
        }
    }

    public class ItemsControl : FrameworkElement
    {
        private IEnumerable _itemsSource;

        public IList Items { get; } = new List<object>();
        public DataTemplate ItemTemplate { get; set; }

        public IEnumerable ItemsSource
        {
            get { return _itemsSource; }
            set
            {
                if (value == _itemsSource)
                    return;
                if (_itemsSource is INotifyCollectionChanged old)
                    old.CollectionChanged -= ItemsChanged;
                _itemsSource = value;
                if (value is INotifyCollectionChanged now)
                    now.CollectionChanged += ItemsChanged;
                // Setting ItemsSource from a list to null throws here, because the reset below
                // enumerates the null source; Silverlight just empties the control.
                ItemsChanged(null, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        private void ItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only the first of several items in one Add event is built, where Silverlight shows
            // them all.
            if (e.Action == NotifyCollectionChangedAction.Add)
                Kids.Insert(e.NewStartingIndex, Build(e.NewItems[0]));
            else if (e.Action == NotifyCollectionChangedAction.Remove)
                Kids.RemoveAt(e.OldStartingIndex);
            else
            {
                Kids.Clear();
                foreach (object item in _itemsSource)
                    Kids.Add(Build(item));
            }
        }

        private FrameworkElement Build(object item)
        {
            var built = (FrameworkElement)Xaml.Create(ItemTemplate.Content, ItemTemplate.Root);
            built.Parent = this;
            built.DataContext = item;
            return built;
        }
    }

    public class ListBox : ItemsControl { }
}

namespace System.Windows.Controls.Primitives
{
    public class Popup : FrameworkElement
    {
        public bool IsOpen { get; set; }
        public UIElement Child { get; set; }
    }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapSource
    {
        public int PixelWidth { get; protected set; }
        public int PixelHeight { get; protected set; }
    }

    public class BitmapImage : BitmapSource
    {
        private readonly Uri _uriSource;

        public BitmapImage(Uri uriSource) => _uriSource = uriSource;

        internal void Load(Action<bool> done)
        {
            Dispatcher.Fetch(_uriSource, body =>
            {
                using (SKCodec codec = SKCodec.Create(new MemoryStream(body)))
                {
                    PixelWidth = codec?.Info.Width ?? 0;
                    PixelHeight = codec?.Info.Height ?? 0;
                    done(codec != null);
                }
            });
        }
    }
}
