// Stand-in for Xamarin.Forms: pages, NavigationPage, navigation and alerts (headless; alerts go out over MessagingCenter as in Xamarin.Forms).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public class Page : VisualElement
    {
        public const string BusySetSignalName = "Xamarin.BusySet";
        public const string AlertSignalName = "Xamarin.SendAlert";
        public const string ActionSheetSignalName = "Xamarin.ShowActionSheet";

        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Page), null);
        public static readonly BindableProperty IconProperty = BindableProperty.Create(nameof(Icon), typeof(FileImageSource), typeof(Page), null);
        public static readonly BindableProperty BackgroundImageProperty = BindableProperty.Create(nameof(BackgroundImage), typeof(string), typeof(Page), null);
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Page), default(Thickness));
        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(Page), false,
            propertyChanged: (b, o, n) =>
            {
                var page = (Page)b;
                if (page.HasAppeared)
                    MessagingCenter.Send(page, BusySetSignalName, (bool)n);
            });

        readonly HookList<ToolbarItem> _toolbarItems;

        public Page()
        {
            _toolbarItems = new HookList<ToolbarItem>(t => t.Parent = this, t => { if (t.Parent == this) t.Parent = null; });
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public FileImageSource Icon
        {
            get => (FileImageSource)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public string BackgroundImage
        {
            get => (string)GetValue(BackgroundImageProperty);
            set => SetValue(BackgroundImageProperty, value);
        }

        public Thickness Padding
        {
            get => (Thickness)GetValue(PaddingProperty);
            set => SetValue(PaddingProperty, value);
        }

        public bool IsBusy
        {
            get => (bool)GetValue(IsBusyProperty);
            set => SetValue(IsBusyProperty, value);
        }

        public IList<ToolbarItem> ToolbarItems => _toolbarItems;

        /// <summary>True between SendAppearing and SendDisappearing.</summary>
        public bool HasAppeared { get; private set; }

        public event EventHandler Appearing;
        public event EventHandler Disappearing;

        protected virtual void OnAppearing()
        {
        }

        protected virtual void OnDisappearing()
        {
        }

        /// <summary>
        /// In this stub a page's back-button handling always gives false. In Xamarin.Forms, a page
        /// whose parent is the Application and that is not its MainPage pops itself off the modal
        /// stack and gives true unless the pop is cancelled.
        /// </summary>
        protected virtual bool OnBackButtonPressed()
        {
            return false;
        }

        public bool SendBackButtonPressed()
        {
            return OnBackButtonPressed();
        }

        public void SendAppearing()
        {
            if (HasAppeared)
                return;
            HasAppeared = true;
            if (IsBusy)
                MessagingCenter.Send(this, BusySetSignalName, true);
            OnAppearing();
            Appearing?.Invoke(this, EventArgs.Empty);
            if (Parent is Application app && app.MainPage == this)
                app.Shown = true;
            Application.Current?.OnPageAppearing(this);
            (this as NavigationPage)?.CurrentPage?.SendAppearing();
        }

        public void SendDisappearing()
        {
            if (!HasAppeared)
                return;
            (this as NavigationPage)?.CurrentPage?.SendDisappearing();
            HasAppeared = false;
            if (IsBusy)
                MessagingCenter.Send(this, BusySetSignalName, false);
            OnDisappearing();
            Disappearing?.Invoke(this, EventArgs.Empty);
            Application.Current?.OnPageDisappearing(this);
        }

        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            if (string.IsNullOrEmpty(cancel))
                throw new ArgumentNullException(nameof(cancel));
            var args = new AlertArguments(title, message, accept, cancel);
            OnMainThread(() => MessagingCenter.Send(this, AlertSignalName, args));
            return args.Result.Task;
        }

        public Task DisplayAlert(string title, string message, string cancel)
        {
            return DisplayAlert(title, message, null, cancel);
        }

        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
        {
            var args = new ActionSheetArguments(title, cancel, destruction, buttons);
            OnMainThread(() => MessagingCenter.Send(this, ActionSheetSignalName, args));
            return args.Result.Task;
        }

        // Dialogs reach whoever plays the user on the main thread, also when a background task asks.
        static void OnMainThread(Action action)
        {
            if (MainLoop.IsInstalled && !MainLoop.IsMainThread)
                MainLoop.Post(action);
            else
                action();
        }
    }

    [ContentProperty("Content")]
    public class ContentPage : Page
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentPage), null,
            propertyChanged: (b, o, n) =>
            {
                var page = (ContentPage)b;
                if (o is View old && old.Parent == page)
                    old.Parent = null;
                if (n is View view)
                    view.Parent = page;
            });

        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        public override IReadOnlyList<Element> LogicalChildren => Content == null ? new Element[0] : new Element[] { Content };
    }

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(Page page)
        {
            Page = page;
        }

        public Page Page { get; }
    }

    public class NavigationPage : Page
    {
        public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.CreateAttached("HasNavigationBar", typeof(bool), typeof(NavigationPage), true);
        public static readonly BindableProperty HasBackButtonProperty = BindableProperty.CreateAttached("HasBackButton", typeof(bool), typeof(NavigationPage), true);
        public static readonly BindableProperty BackButtonTitleProperty = BindableProperty.CreateAttached("BackButtonTitle", typeof(string), typeof(NavigationPage), null);
        public static readonly BindableProperty TitleIconProperty = BindableProperty.CreateAttached("TitleIcon", typeof(FileImageSource), typeof(NavigationPage), null);
        public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.Create(nameof(BarBackgroundColor), typeof(Color), typeof(NavigationPage), Color.Default);
        public static readonly BindableProperty BarTextColorProperty = BindableProperty.Create(nameof(BarTextColor), typeof(Color), typeof(NavigationPage), Color.Default);

        readonly List<Page> _stack = new List<Page>();
        readonly StackNavigation _navigation;

        public NavigationPage()
        {
            _navigation = new StackNavigation(this);
            NavigationProxy.Inner = _navigation;
        }

        public NavigationPage(Page root) : this()
        {
            Add(root, _stack.Count);
            CurrentPage = root;
        }

        public Color BarBackgroundColor
        {
            get => (Color)GetValue(BarBackgroundColorProperty);
            set => SetValue(BarBackgroundColorProperty, value);
        }

        public Color BarTextColor
        {
            get => (Color)GetValue(BarTextColorProperty);
            set => SetValue(BarTextColorProperty, value);
        }

        public Page CurrentPage { get; private set; }

        public Page RootPage => _stack.FirstOrDefault();

        internal IReadOnlyList<Page> Stack => _stack.ToList();

        public override IReadOnlyList<Element> LogicalChildren => _stack.Cast<Element>().ToList();

        public event EventHandler<NavigationEventArgs> Pushed;
        public event EventHandler<NavigationEventArgs> Popped;
        public event EventHandler<NavigationEventArgs> PoppedToRoot;

        public static bool GetHasNavigationBar(BindableObject page) => (bool)page.GetValue(HasNavigationBarProperty);
        public static void SetHasNavigationBar(BindableObject page, bool value) => page.SetValue(HasNavigationBarProperty, value);
        public static bool GetHasBackButton(Page page) => (bool)page.GetValue(HasBackButtonProperty);
        public static void SetHasBackButton(Page page, bool value) => page.SetValue(HasBackButtonProperty, value);
        public static string GetBackButtonTitle(BindableObject page) => (string)page.GetValue(BackButtonTitleProperty);
        public static void SetBackButtonTitle(BindableObject page, string value) => page.SetValue(BackButtonTitleProperty, value);
        public static FileImageSource GetTitleIcon(BindableObject bindable) => (FileImageSource)bindable.GetValue(TitleIconProperty);
        public static void SetTitleIcon(BindableObject bindable, FileImageSource value) => bindable.SetValue(TitleIconProperty, value);

        void Add(Page page, int index)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));
            if (_stack.Contains(page))
                throw new InvalidOperationException("Page must not already be in the navigation stack");
            _stack.Insert(index, page);
            page.Parent = this;
            page.NavigationProxy.Inner = _navigation;
        }

        void Forget(Page page)
        {
            _stack.Remove(page);
            if (page.Parent == this)
                page.Parent = null;
            if (page.NavigationProxy.Inner == _navigation)
                page.NavigationProxy.Inner = null;
        }

        public Task PushAsync(Page page) => PushAsync(page, true);

        /// <summary>
        /// The animated flag is ignored here, and the returned task is already complete. The page
        /// appearing and disappearing happen synchronously before the call returns. In
        /// Xamarin.Forms the push can animate, and the task finishes when the transition ends.
        /// </summary>
        public Task PushAsync(Page page, bool animated)
        {
            var old = CurrentPage;
            Add(page, _stack.Count);
            CurrentPage = page;
            OnPropertyChanged(nameof(CurrentPage));
            if (HasAppeared)
            {
                old?.SendDisappearing();
                page.SendAppearing();
            }
            Pushed?.Invoke(this, new NavigationEventArgs(page));
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync() => PopAsync(true);

        /// <summary>
        /// As with PushAsync, animated is ignored and the result is an already finished task.
        /// Lifecycle calls run synchronously rather than after a transition.
        /// </summary>
        public Task<Page> PopAsync(bool animated)
        {
            if (_stack.Count <= 1)
                return Task.FromResult<Page>(null);
            var page = _stack[_stack.Count - 1];
            Forget(page);
            CurrentPage = _stack[_stack.Count - 1];
            OnPropertyChanged(nameof(CurrentPage));
            if (HasAppeared)
            {
                page.SendDisappearing();
                CurrentPage.SendAppearing();
            }
            Popped?.Invoke(this, new NavigationEventArgs(page));
            return Task.FromResult(page);
        }

        public Task PopToRootAsync() => PopToRootAsync(true);

        public Task PopToRootAsync(bool animated)
        {
            if (_stack.Count <= 1)
                return Task.CompletedTask;
            var old = CurrentPage;
            foreach (var page in _stack.Skip(1).ToList())
                Forget(page);
            CurrentPage = _stack[0];
            OnPropertyChanged(nameof(CurrentPage));
            if (HasAppeared)
            {
                old.SendDisappearing();
                CurrentPage.SendAppearing();
            }
            PoppedToRoot?.Invoke(this, new NavigationEventArgs(old));
            return Task.CompletedTask;
        }

        internal void InsertPageBefore(Page page, Page before)
        {
            var index = _stack.IndexOf(before);
            if (index < 0)
                throw new ArgumentException("before must be a child of the NavigationPage", nameof(before));
            Add(page, index);
            if (index == 0)
                OnPropertyChanged(nameof(RootPage));
        }

        internal void RemovePage(Page page)
        {
            if (page == CurrentPage && page == RootPage)
                throw new InvalidOperationException("Cannot remove root page when it is also the currently displayed page.");
            if (page == CurrentPage)
            {
                PopAsync();
                return;
            }
            if (!_stack.Contains(page))
                throw new ArgumentException("Page to remove must be contained on this Navigation Page");
            Forget(page);
        }

        protected override bool OnBackButtonPressed()
        {
            if (CurrentPage != null && CurrentPage.SendBackButtonPressed())
                return true;
            if (_stack.Count > 1)
            {
                PopAsync();
                return true;
            }
            return false;
        }

        sealed class StackNavigation : INavigation
        {
            readonly NavigationPage _owner;

            public StackNavigation(NavigationPage owner)
            {
                _owner = owner;
            }

            public IReadOnlyList<Page> NavigationStack => _owner.Stack;
            public IReadOnlyList<Page> ModalStack => Application.ModalNavigation.ModalStack;
            public void InsertPageBefore(Page page, Page before) => _owner.InsertPageBefore(page, before);
            public void RemovePage(Page page) => _owner.RemovePage(page);
            public Task<Page> PopAsync() => _owner.PopAsync();
            public Task<Page> PopAsync(bool animated) => _owner.PopAsync(animated);
            public Task PopToRootAsync() => _owner.PopToRootAsync();
            public Task PopToRootAsync(bool animated) => _owner.PopToRootAsync(animated);
            public Task PushAsync(Page page) => _owner.PushAsync(page);
            public Task PushAsync(Page page, bool animated) => _owner.PushAsync(page, animated);
            public Task<Page> PopModalAsync() => Application.ModalNavigation.PopModalAsync();
            public Task<Page> PopModalAsync(bool animated) => Application.ModalNavigation.PopModalAsync(animated);
            public Task PushModalAsync(Page page) => Application.ModalNavigation.PushModalAsync(page);
            public Task PushModalAsync(Page page, bool animated) => Application.ModalNavigation.PushModalAsync(page, animated);
        }
    }

    public interface INavigation
    {
        IReadOnlyList<Page> ModalStack { get; }
        IReadOnlyList<Page> NavigationStack { get; }
        void InsertPageBefore(Page page, Page before);
        Task<Page> PopAsync();
        Task<Page> PopAsync(bool animated);
        Task<Page> PopModalAsync();
        Task<Page> PopModalAsync(bool animated);
        Task PopToRootAsync();
        Task PopToRootAsync(bool animated);
        Task PushAsync(Page page);
        Task PushAsync(Page page, bool animated);
        Task PushModalAsync(Page page);
        Task PushModalAsync(Page page, bool animated);
        void RemovePage(Page page);
    }

    // An element's Navigation: forwards to the navigation the element ends up in, at the time of the call.
    internal sealed class NavigationProxy : INavigation
    {
        readonly VisualElement _owner;

        public NavigationProxy(VisualElement owner)
        {
            _owner = owner;
        }

        public INavigation Inner { get; set; }

        INavigation Target
        {
            get
            {
                if (Inner != null)
                    return Inner;
                for (var e = _owner.Parent; e != null; e = e.Parent)
                    if (e is VisualElement ve)
                        return ve.NavigationProxy.Target;
                var main = Application.Current?.MainPage;
                if (main != null && main != _owner)
                    return main.NavigationProxy.Target;
                return Application.ModalNavigation;
            }
        }

        public IReadOnlyList<Page> ModalStack => Target.ModalStack;
        public IReadOnlyList<Page> NavigationStack => Target.NavigationStack;
        public void InsertPageBefore(Page page, Page before) => Target.InsertPageBefore(page, before);
        public Task<Page> PopAsync() => Target.PopAsync();
        public Task<Page> PopAsync(bool animated) => Target.PopAsync(animated);
        public Task<Page> PopModalAsync() => Target.PopModalAsync();
        public Task<Page> PopModalAsync(bool animated) => Target.PopModalAsync(animated);
        public Task PopToRootAsync() => Target.PopToRootAsync();
        public Task PopToRootAsync(bool animated) => Target.PopToRootAsync(animated);
        public Task PushAsync(Page page) => Target.PushAsync(page);
        public Task PushAsync(Page page, bool animated) => Target.PushAsync(page, animated);
        public Task PushModalAsync(Page page) => Target.PushModalAsync(page);
        public Task PushModalAsync(Page page, bool animated) => Target.PushModalAsync(page, animated);
        public void RemovePage(Page page) => Target.RemovePage(page);
    }

    // The application-wide modal stack (and the navigation of a MainPage that is no NavigationPage).
    internal sealed class ModalNavigation : INavigation
    {
        readonly List<Page> _modal = new List<Page>();

        public IReadOnlyList<Page> ModalStack => _modal.ToList();
        public IReadOnlyList<Page> NavigationStack => new Page[0];

        Page Below => _modal.Count > 0 ? _modal[_modal.Count - 1] : Application.Current?.MainPage;

        public Task PushModalAsync(Page page) => PushModalAsync(page, true);

        /// <summary>
        /// animated is ignored, and no renderer takes part: the page goes straight onto the stack.
        /// The page below gets SendDisappearing at once, and the new page gets SendAppearing at
        /// once. In Xamarin.Forms the platform presents the modal page, possibly with an animation,
        /// before the task completes.
        /// </summary>
        public Task PushModalAsync(Page page, bool animated)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));
            var below = Below;
            _modal.Add(page);
            if (page.Parent == null)
                page.Parent = Application.Current;
            if (below != null && below.HasAppeared)
            {
                below.SendDisappearing();
                page.SendAppearing();
            }
            else if (Application.Current != null && Application.Current.Shown)
                page.SendAppearing();
            return Task.CompletedTask;
        }

        public Task<Page> PopModalAsync() => PopModalAsync(true);

        public Task<Page> PopModalAsync(bool animated)
        {
            if (_modal.Count == 0)
                throw new InvalidOperationException("PopModalAsync failed because modal stack is currently empty.");
            var page = _modal[_modal.Count - 1];
            _modal.RemoveAt(_modal.Count - 1);
            var shown = page.HasAppeared;
            page.SendDisappearing();
            if (page.Parent == Application.Current)
                page.Parent = null;
            if (shown)
                Below?.SendAppearing();
            return Task.FromResult(page);
        }

        internal void Clear()
        {
            if (_modal.Count > 0)
                _modal[_modal.Count - 1].SendDisappearing();
            _modal.Clear();
        }

        static Exception NotSupported(string what) =>
            new InvalidOperationException(what + " is not supported globally on Android, please use a NavigationPage.");

        public void InsertPageBefore(Page page, Page before) => throw NotSupported("InsertPageBefore");
        public Task<Page> PopAsync() => throw NotSupported("PopAsync");
        public Task<Page> PopAsync(bool animated) => throw NotSupported("PopAsync");
        public Task PopToRootAsync() => throw NotSupported("PopToRootAsync");
        public Task PopToRootAsync(bool animated) => throw NotSupported("PopToRootAsync");
        public Task PushAsync(Page page) => throw NotSupported("PushAsync");
        public Task PushAsync(Page page, bool animated) => throw NotSupported("PushAsync");
        public void RemovePage(Page page) => throw NotSupported("RemovePage");
    }
}

namespace Xamarin.Forms.Internals
{
    public class AlertArguments
    {
        public AlertArguments(string title, string message, string accept, string cancel)
        {
            Title = title;
            Message = message;
            Accept = accept;
            Cancel = cancel;
            Result = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        }

        public string Title { get; }
        public string Message { get; }
        public string Accept { get; }
        public string Cancel { get; }
        public TaskCompletionSource<bool> Result { get; }

        public void SetResult(bool result)
        {
            Result.TrySetResult(result);
        }
    }

    public class ActionSheetArguments
    {
        public ActionSheetArguments(string title, string cancel, string destruction, IEnumerable<string> buttons)
        {
            Title = title;
            Cancel = cancel;
            Destruction = destruction;
            Buttons = buttons?.Where(b => b != null).ToList() ?? new List<string>();
            Result = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        }

        public string Title { get; }
        public string Cancel { get; }
        public string Destruction { get; }
        public IEnumerable<string> Buttons { get; }
        public TaskCompletionSource<string> Result { get; }

        public void SetResult(string result)
        {
            Result.TrySetResult(result);
        }
    }

    public static class Screen
    {
        /// <summary>The page the user sees: top popup, else top modal page, else the NavigationPage's current page, else MainPage.</summary>
        public static Page TopPage
        {
            get
            {
                var popups = Rg.Plugins.Popup.Services.PopupNavigation.PopupStack;
                if (popups.Count > 0)
                    return popups[popups.Count - 1];
                var modal = Application.ModalNavigation.ModalStack;
                Page page = modal.Count > 0 ? modal[modal.Count - 1] : Application.Current?.MainPage;
                while (page is NavigationPage nav && nav.CurrentPage != null)
                    page = nav.CurrentPage;
                return page;
            }
        }
    }
}
