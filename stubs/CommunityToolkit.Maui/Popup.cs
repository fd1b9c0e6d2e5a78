// Stand-in for the CommunityToolkit.Maui package (not served here): the popup, its ShowPopupAsync and the builder's
// UseMauiCommunityToolkit, with the members the app's files call (the toolkit's API before its "Popup v2").
// A phone draws the popup over the page; here showing it attaches it to the page and announces it through
// PopupExtensions.Shown, where the host that plays the user finds it.
using CommunityToolkit.Maui.Views;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Views")]

namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
        /// <summary>
        /// The stand-in's popups need no handler or service of their own, so nothing is registered.
        /// </summary>
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
    }
}

namespace CommunityToolkit.Maui.Views
{
    /// <summary>
    /// A popup over a page: its content, and the result it closes with.
    /// </summary>
    [ContentProperty(nameof(Content))]
    public class Popup : Element
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(Popup),
            propertyChanged: (popup, oldContent, newContent) =>
            {
                if (oldContent is View old) ((Popup)popup).RemoveLogicalChild(old);
                if (newContent is View content) ((Popup)popup).AddLogicalChild(content);
            });

        public static readonly BindableProperty CanBeDismissedByTappingOutsideOfPopupProperty =
            BindableProperty.Create(nameof(CanBeDismissedByTappingOutsideOfPopup), typeof(bool), typeof(Popup), true);

        private readonly TaskCompletionSource<object?> _result = new();

        public View? Content
        {
            get => (View?)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        public bool CanBeDismissedByTappingOutsideOfPopup
        {
            get => (bool)GetValue(CanBeDismissedByTappingOutsideOfPopupProperty);
            set => SetValue(CanBeDismissedByTappingOutsideOfPopupProperty, value);
        }

        /// <summary>
        /// Completes with the value given to <see cref="Close"/>.
        /// </summary>
        public Task<object?> Result => _result.Task;

        /// <summary>
        /// Closes the popup with a result; a popup closes once.
        /// </summary>
        public void Close(object? result = null)
        {
            if (_result.TrySetResult(result))
            {
                Parent = null;
            }
        }

        /// <summary>
        /// A tap beside the popup: it closes with no result when it may be dismissed that way.
        /// </summary>
        public void OnDismissedByTappingOutsideOfPopup()
        {
            if (CanBeDismissedByTappingOutsideOfPopup)
            {
                Close();
            }
        }
    }

    public static class PopupExtensions
    {
        /// <summary>
        /// Raised when a popup is shown over a page.
        /// </summary>
        public static event Action<Popup>? Shown;

        /// <summary>
        /// Shows the popup over the page and completes when it closes, with its result.
        /// </summary>
        public static Task<object?> ShowPopupAsync(this Page page, Popup popup, CancellationToken token = default)
        {
            popup.Parent = page;
            token.Register(() => popup.Close());
            Shown?.Invoke(popup);
            return popup.Result;
        }
    }
}
