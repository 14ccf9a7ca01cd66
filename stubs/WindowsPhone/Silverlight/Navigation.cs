// Stand-in for Silverlight's System.Windows.Navigation (phone platform): the page's view of its
// frame (NavigationService), the query string of the URI it was reached by, the event arguments
// of frame navigation, the journal entries of the back stack, and URI mapping.
using System.Collections.Generic;
using System.Windows.Controls;
using Microsoft.Phone.Controls;

namespace System.Windows.Navigation
{
    public enum NavigationMode
    {
        New,
        Back,
        Forward,
        Refresh,
        Reset
    }

    public class NavigationEventArgs : EventArgs
    {
        internal NavigationEventArgs(object content, Uri uri, NavigationMode mode, bool isNavigationInitiator)
        {
            Content = content;
            Uri = uri;
            NavigationMode = mode;
            IsNavigationInitiator = isNavigationInitiator;
        }

        public object Content { get; private set; }
        public Uri Uri { get; private set; }
        public NavigationMode NavigationMode { get; private set; }
        public bool IsNavigationInitiator { get; private set; }
    }

    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);

    public sealed class NavigatingCancelEventArgs : ComponentModel.CancelEventArgs
    {
        internal NavigatingCancelEventArgs(Uri uri, NavigationMode mode, bool isCancelable)
        {
            Uri = uri;
            NavigationMode = mode;
            IsCancelable = isCancelable;
        }

        public Uri Uri { get; private set; }
        public NavigationMode NavigationMode { get; private set; }
        public bool IsCancelable { get; private set; }
    }

    public delegate void NavigatingCancelEventHandler(object sender, NavigatingCancelEventArgs e);

    public sealed class NavigationFailedEventArgs : EventArgs
    {
        internal NavigationFailedEventArgs(Uri uri, Exception exception)
        {
            Uri = uri;
            Exception = exception;
        }

        public Uri Uri { get; private set; }
        public Exception Exception { get; private set; }
        public bool Handled { get; set; }
    }

    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);

    /// <summary>A back stack entry: the URI, and the page while it is kept alive.</summary>
    public sealed class JournalEntry
    {
        internal JournalEntry(Uri source, Page page)
        {
            Source = source;
            Page = page;
        }

        public Uri Source { get; private set; }

        internal Page Page { get; set; }
    }

    public abstract class UriMapperBase
    {
        public abstract Uri MapUri(Uri uri);
    }

    /// <summary>The query string of the URI a page was reached by, %-decoded ("+" stays).</summary>
    public sealed class NavigationContext
    {
        internal NavigationContext(Uri uri)
        {
            var query = new Dictionary<string, string>();
            string text = uri == null ? "" : uri.OriginalString;
            int mark = text.IndexOf('?');
            if (mark >= 0)
            {
                string rest = text.Substring(mark + 1);
                int hash = rest.IndexOf('#');
                if (hash >= 0)
                {
                    rest = rest.Substring(0, hash);
                }
                foreach (string pair in rest.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int equals = pair.IndexOf('=');
                    string key = Uri.UnescapeDataString(equals < 0 ? pair : pair.Substring(0, equals));
                    string value = equals < 0 ? "" : Uri.UnescapeDataString(pair.Substring(equals + 1));
                    query[key] = value;
                }
            }
            QueryString = query;
        }

        public IDictionary<string, string> QueryString { get; private set; }
    }

    /// <summary>A page's handle on the frame that shows it.</summary>
    public sealed class NavigationService
    {
        readonly PhoneApplicationFrame _frame;

        internal NavigationService(PhoneApplicationFrame frame)
        {
            _frame = frame;
        }

        public bool Navigate(Uri source)
        {
            return _frame.Navigate(source);
        }

        public bool CanGoBack
        {
            get { return _frame.CanGoBack; }
        }

        public void GoBack()
        {
            _frame.GoBack();
        }
    }
}
