/*
 * Shared client state for the page header (title, back-button flag, right-side action buttons)
 * plus an in-app history of visited locations. The constructor subscribes to
 * NavigationManager.LocationChanged. Each new location clears the header actions, disables the
 * back button, raises HeaderChanged and pushes the URL, so pages must register their header items
 * after navigation. NavigateBack pops that history to choose a target. Components listen to
 * HeaderChanged to redraw the header and to NotifyDataChanged, raised by DataChanged, to refresh
 * data. Dispose removes the navigation subscription.
 */
namespace MelbeVio.Client.Services
{
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Routing;
    using Microsoft.JSInterop;

    public class AppState : IDisposable
    {
        private readonly NavigationManager _navigationManager;
        private readonly IJSRuntime _jsRuntime;

        /// <summary>
        /// The top of the stack is the current page's absolute location.
        /// </summary>
        private Stack<string> _history;
        bool _goBackEnabled;
        bool _disposedValue;
        string _pageTitle;

        public event EventHandler HeaderChanged;
        public event EventHandler NotifyDataChanged;

        /// <summary>
        /// Counts the current page too, so a single entry still reports true.
        /// </summary>
        public bool CanGoBack => _history.Count > 0;

        public bool GoBackEnabled
        {
            get => _goBackEnabled;
            set
            {
                _goBackEnabled = value;
                HeaderChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public string PageTitle
        {
            get => _pageTitle;
            set
            {
                _pageTitle = value;
                HeaderChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Only AddRightNavigationItem and ClearRightNavigationItem raise HeaderChanged; editing
        /// the list directly does not.
        /// </summary>
        public List<RightNavigationActionItem> RightNavigationItems { get; private set; } = new List<RightNavigationActionItem>();

        /// <summary>
        /// Starts empty, so the first location notification always counts as new.
        /// </summary>
        string _lastLocation = String.Empty;

        public AppState(NavigationManager navigationManager, IJSRuntime jsRuntime, ToastService toastService)
        {
            _navigationManager = navigationManager;
            _jsRuntime = jsRuntime;
            _history = new Stack<string>();
            _navigationManager.LocationChanged += OnLocationChanged;
        }

        public void AddRightNavigationItem(RightNavigationActionItem item)
        {
            RightNavigationItems.Add(item);
            HeaderChanged?.Invoke(this, EventArgs.Empty);
        }

        public void ClearRightNavigationItem()
        {
            RightNavigationItems.Clear();
            HeaderChanged?.Invoke(this, EventArgs.Empty);
        }

        public void DataChanged()
        {
            NotifyDataChanged?.Invoke(this, EventArgs.Empty);
        }

        private async void OnLocationChanged(object sender, LocationChangedEventArgs args)
        {
            // The header is reset and the history grows only when the URL actually differs. A
            // repeated notification for the same location keeps the actions the page has already
            // registered.
            if (!_lastLocation.Equals(args.Location))
            {
                _lastLocation = args.Location;
                RightNavigationItems.Clear();
                // The setter already raises HeaderChanged once, and the header is raised again
                // after the list is cleared.
                GoBackEnabled = false;
                HeaderChanged?.Invoke(this, EventArgs.Empty);
                _history.Push(args.Location);
            }

            // Runs on every notification, including repeats of the same location.
            await _jsRuntime.InvokeVoidAsync("removeBackdrop");
        }

        /// <summary>
        /// Pops the current page, then pops the one before it, because navigating there pushes it
        /// again. For example, stack /, /a, /b returns /a and leaves /, which becomes /, /a after
        /// navigation. A single entry empties the stack and returns null.
        /// </summary>
        private string GetPreviousPage()
        {
            if (CanGoBack)
            {
                _ = _history.Pop();
                if (CanGoBack)
                {
                    return _history.Pop();
                }
            }

           return null;
        }

        public void NavigateBack()
        {
           string previousLocation = GetPreviousPage();
            if(previousLocation != null)
            {
                _navigationManager.NavigateTo(previousLocation, forceLoad: false);
                return;
            }

            // With no earlier page, navigation falls back to the site root.
            _navigationManager.NavigateTo("/", forceLoad: false);

        }

        /// <summary>
        /// Only the managed path unsubscribes; _disposedValue makes repeated calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _navigationManager.LocationChanged -= OnLocationChanged;
                }


                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
