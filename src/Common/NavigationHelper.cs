using System;
using System.Collections.Generic;
using System.Windows.Input;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;

namespace IxteRex.Common
{
    public delegate void LoadStateEventHandler(object sender, LoadStateEventArgs e);
    public delegate void SaveStateEventHandler(object sender, SaveStateEventArgs e);

    /// <summary>
    /// Keeps a page's state in its frame's session state, one entry per back-stack depth, so that a page
    /// that is navigated back to gets in LoadState what it stored in SaveState when it was left.
    /// </summary>
    public class NavigationHelper
    {
        private readonly Page page;
        private string pageKey;

        public event LoadStateEventHandler LoadState;
        public event SaveStateEventHandler SaveState;

        public ICommand GoBackCommand { get; }

        public NavigationHelper(Page page)
        {
            this.page = page;
            GoBackCommand = new GoBackCommandImpl(this);
        }

        public void GoBack()
        {
            if (page.Frame != null && page.Frame.CanGoBack)
                page.Frame.GoBack();
        }

        public void OnNavigatedTo(NavigationEventArgs e)
        {
            var frameState = SuspensionManager.SessionStateForFrame(page.Frame);
            pageKey = "Page-" + page.Frame.BackStackDepth;

            if (e.NavigationMode == NavigationMode.New)
            {
                // A new page at this depth: what was kept for this depth and deeper is stale.
                for (var depth = page.Frame.BackStackDepth; frameState.Remove("Page-" + depth); depth++)
                {
                }
                LoadState?.Invoke(this, new LoadStateEventArgs(null));
            }
            else
            {
                object pageState;
                frameState.TryGetValue(pageKey, out pageState);
                LoadState?.Invoke(this, new LoadStateEventArgs((Dictionary<string, object>)pageState));
            }
        }

        public void OnNavigatedFrom(NavigationEventArgs e)
        {
            var frameState = SuspensionManager.SessionStateForFrame(page.Frame);
            var pageState = new Dictionary<string, object>();
            SaveState?.Invoke(this, new SaveStateEventArgs(pageState));
            frameState[pageKey] = pageState;
        }

        private sealed class GoBackCommandImpl : ICommand
        {
            private readonly NavigationHelper helper;

            public event EventHandler CanExecuteChanged { add { } remove { } }

            public GoBackCommandImpl(NavigationHelper helper)
            {
                this.helper = helper;
            }

            public bool CanExecute(object parameter)
            {
                return true;
            }

            public void Execute(object parameter)
            {
                helper.GoBack();
            }
        }
    }

    public class LoadStateEventArgs : EventArgs
    {
        /// <summary>What the page kept in SaveState, or null when it is new.</summary>
        public Dictionary<string, object> PageState { get; }

        public LoadStateEventArgs(Dictionary<string, object> pageState)
        {
            PageState = pageState;
        }
    }

    public class SaveStateEventArgs : EventArgs
    {
        public Dictionary<string, object> PageState { get; }

        public SaveStateEventArgs(Dictionary<string, object> pageState)
        {
            PageState = pageState;
        }
    }
}
