// Stand-in for Rg.Plugins.Popup 1.x: popup pages on a popup stack above the navigation (headless, animations kept as data).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Enums
{
    public enum MoveAnimationOptions
    {
        Center,
        Left,
        Right,
        Top,
        Bottom
    }
}

namespace Rg.Plugins.Popup.Contracts
{
    /// <summary>
    /// This interface declares no members here. The plugin's own IPopupAnimation has members
    /// through which an animation prepares and plays its own appearing and disappearing. So in this
    /// stub a ScaleAnimation, or any other animation, is only data that nothing runs.
    /// </summary>
    public interface IPopupAnimation
    {
    }
}

namespace Rg.Plugins.Popup.Animations
{
    public class ScaleAnimation : IPopupAnimation
    {
        public MoveAnimationOptions PositionIn { get; set; } = MoveAnimationOptions.Center;

        public MoveAnimationOptions PositionOut { get; set; } = MoveAnimationOptions.Center;

        public double ScaleIn { get; set; } = 0.8;

        public double ScaleOut { get; set; } = 0.8;

        public uint DurationIn { get; set; } = 200;

        public uint DurationOut { get; set; } = 200;

        public Easing EasingIn { get; set; } = Easing.SinOut;

        public Easing EasingOut { get; set; } = Easing.SinIn;
    }
}

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty AnimationProperty = BindableProperty.Create(nameof(Animation), typeof(IPopupAnimation), typeof(PopupPage), null);
        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty = BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);

        public PopupPage()
        {
            Animation = new ScaleAnimation();
        }

        public event EventHandler BackgroundClicked;

        public IPopupAnimation Animation
        {
            get => (IPopupAnimation)GetValue(AnimationProperty);
            set => SetValue(AnimationProperty, value);
        }

        public bool CloseWhenBackgroundIsClicked
        {
            get => (bool)GetValue(CloseWhenBackgroundIsClickedProperty);
            set => SetValue(CloseWhenBackgroundIsClickedProperty, value);
        }

        /// <summary>The user taps outside the popup: closes it unless OnBackgroundClicked says no.</summary>
        public async Task SendBackgroundClick()
        {
            BackgroundClicked?.Invoke(this, EventArgs.Empty);
            if (OnBackgroundClicked() && PopupNavigation.PopupStack.Contains(this))
            {
                await PopupNavigation.RemovePageAsync(this);
            }
        }

        protected virtual bool OnBackgroundClicked()
        {
            return CloseWhenBackgroundIsClicked;
        }
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        private static readonly List<PopupPage> stack = new List<PopupPage>();

        /// <summary>The open popups, the top one last.</summary>
        public static IReadOnlyList<PopupPage> PopupStack
        {
            get
            {
                lock (stack)
                {
                    return stack.ToList();
                }
            }
        }

        /// <summary>
        /// The animate argument is ignored, and nothing is shown. The page is only recorded on the
        /// list and given SendAppearing, whereas the plugin displays the page above the app and
        /// plays its Animation before the task completes.
        /// </summary>
        public static Task PushAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
            {
                throw new ArgumentNullException(nameof(page));
            }
            lock (stack)
            {
                if (stack.Contains(page))
                {
                    throw new InvalidOperationException("This popup is already on the popup stack.");
                }
                stack.Add(page);
            }
            if (page.Parent == null)
            {
                page.Parent = Application.Current;
            }
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public static Task PopAsync(bool animate = true)
        {
            PopupPage top;
            lock (stack)
            {
                top = stack.LastOrDefault();
            }
            if (top == null)
            {
                throw new IndexOutOfRangeException("The popup stack is empty.");
            }
            return RemovePageAsync(top, animate);
        }

        public static async Task PopAllAsync(bool animate = true)
        {
            List<PopupPage> pages;
            lock (stack)
            {
                if (stack.Count == 0)
                {
                    throw new IndexOutOfRangeException("The popup stack is empty.");
                }
                pages = stack.AsEnumerable().Reverse().ToList();
            }
            foreach (var page in pages)
            {
                await RemovePageAsync(page, animate);
            }
        }

        public static Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
            {
                throw new ArgumentNullException(nameof(page));
            }
            lock (stack)
            {
                if (!stack.Remove(page))
                {
                    throw new InvalidOperationException("This popup is not on the popup stack.");
                }
            }
            page.SendDisappearing();
            if (page.Parent == Application.Current)
            {
                page.Parent = null;
            }
            return Task.CompletedTask;
        }

        /// <summary>Forgets all popups without events (between test runs).</summary>
        public static void Clear()
        {
            lock (stack)
            {
                stack.Clear();
            }
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtension
    {
        public static Task PushPopupAsync(this INavigation sender, PopupPage page, bool animate = true) => PopupNavigation.PushAsync(page, animate);

        public static Task PopPopupAsync(this INavigation sender, bool animate = true) => PopupNavigation.PopAsync(animate);

        public static Task PopAllPopupAsync(this INavigation sender, bool animate = true) => PopupNavigation.PopAllAsync(animate);
    }
}
