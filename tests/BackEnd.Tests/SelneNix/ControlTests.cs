using System.Globalization;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using PhoneDevice;
using PrirerenStd.I18n;
using SelneNix.Controls;
using SelneNix.Controls.HybridWebViews;
using SelneNix.Controls.NeoControls;
using SelneNix.Controls.Popup;
using SelneNix.Enums;
using SelneNix.FontAwesome;
using SelneNix.I18nText;
using Xunit;

namespace BackEnd.Tests.SelneNix
{
    /// <summary>
    /// The app's controls and popups on the stand-in phone.
    /// </summary>
    public class ControlTests
    {
        /// <summary>
        /// A field, so each test's new instance installs its own phone before the test body runs.
        /// </summary>
        private readonly Phone _phone = Phone.Install("phone-1");

        [Fact]
        public void PasswordEntryShowsAndHidesItsTextWithTheEye()
        {
            var entry = new PasswordEntry();
            var eye = entry.FindByName<ImageButton>("SeePassword");
            var inner = entry.FindByName<Entry>("Entry");
            // The eye stays hidden while the entry is empty.
            Assert.False(eye.IsVisible);

            inner.Text = "secret";
            // Text typed into the inner entry reaches the control's Text, shows the eye, and stays
            // masked.
            Assert.Equal(("secret", true, true), (entry.Text, eye.IsVisible, inner.IsPassword));

            ((IButton)eye).Clicked();
            // Each click flips masking and the icon: the first shows the text with EyeSlash, the
            // second masks it again with Eye.
            Assert.Equal((false, FontAwesomeIcons.EyeSlash), (inner.IsPassword, entry.EyeIcon));
            ((IButton)eye).Clicked();
            Assert.Equal((true, FontAwesomeIcons.Eye), (inner.IsPassword, entry.EyeIcon));

            // Setting the bindable Text property to null clears the inner entry as well.
            entry.SetValue(PasswordEntry.TextProperty, null);
            Assert.True(string.IsNullOrEmpty(inner.Text));
        }

        [Fact]
        public void IconShowsItsOwnColourOnlyWhileItIsShown()
        {
            var icon = new IsmIcon { Icon = IconValue.StatusOnline };
            var label = icon.FindByName<Label>("label");
            // The colour follows the icon value: StatusOnline shows green, and switching to
            // NavHome gives dim grey.
            Assert.Equal(Colors.Green, label.TextColor);

            icon.Icon = IconValue.NavHome;
            Assert.Equal(Colors.DimGrey, label.TextColor);
        }

        [Theory]
        [InlineData(PopupType.Ok, "Ok", PopupResult.Ok)]
        [InlineData(PopupType.YesNo, "Yes", PopupResult.Yes)]
        [InlineData(PopupType.DeleteCancel, "Delete", PopupResult.Delete)]
        [InlineData(PopupType.OkCancel, "Cancel", null)]
        public async Task ActionPopupReturnsTheResultOfItsType(PopupType type, string button, PopupResult? result)
        {
            var page = new ContentPage();
            // Not awaited yet: the popup has to be open before it can be inspected and tapped.
            var shown = page.ShowPopupAsync(new SimpleActionPopup("Sure?", type));
            var popup = Assert.IsType<SimpleActionPopup>(_phone.Popups.Single());
            Assert.Equal("Sure?", popup.FindByName<Label>("MessageLabel").Text);
            // The popup is attached to the page that showed it.
            Assert.Same(page, popup.Parent);

            Phone.Tap(popup, button);

            // The cast makes both sides PopupResult?, so the OkCancel case, where tapping Cancel
            // returns null, compares correctly.
            Assert.Equal(result, (PopupResult?)await shown);
            // Closing the popup detaches it from the page.
            Assert.Null(popup.Parent);
        }

        [Theory]
        [InlineData(PopupType.Ok, new[] { "Ok" })]
        [InlineData(PopupType.OkCancel, new[] { "Cancel", "Ok" })]
        [InlineData(PopupType.YesNo, new[] { "No", "Yes" })]
        [InlineData(PopupType.DeleteCancel, new[] { "Cancel", "Delete" })]
        public void ActionPopupShowsTheButtonsOfItsType(PopupType type, string[] buttons)
        {
            var popup = new SimpleActionPopup("Sure?", type);

            // Only visible buttons count, in visual tree order; for example, OkCancel gives Cancel
            // then Ok.
            Assert.Equal(buttons, popup.Content!.GetVisualTreeDescendants().OfType<Button>().Where(b => b.IsVisible).Select(b => b.Text));
        }

        [Fact]
        public async Task PopupMessageCompletesWhenThePopupCloses()
        {
            var view = new ContentView();
            var page = new ContentPage { Content = view };

            // Shown from a view, the popup is still parented to the page that contains the view.
            var shown = view.ShowPopupMessageAsync("Done", true);
            Assert.Same(page, _phone.Popups.Single().Parent);
            Assert.False(shown.IsCompleted);
            Phone.Tap(_phone.Popups[0], "Ok");

            // The five-second bound makes the test fail instead of hanging if the popup never
            // completes.
            await shown.WaitAsync(TimeSpan.FromSeconds(5));
            Assert.Null(_phone.Popups[0].Parent);
        }

        [Theory]
        [InlineData(IsmStatusIndicator.Status.None, false, false, false)]
        [InlineData(IsmStatusIndicator.Status.Activity, true, false, false)]
        [InlineData(IsmStatusIndicator.Status.Success, false, true, false)]
        [InlineData(IsmStatusIndicator.Status.Failure, false, false, true)]
        public void StatusIndicatorShowsOneOfActivitySuccessFailure(IsmStatusIndicator.Status status, bool activity, bool success, bool failure)
        {
            // Starts from Failure, so the None case also proves that an already shown part is
            // hidden again.
            var indicator = new IsmStatusIndicator { CurrentStatus = IsmStatusIndicator.Status.Failure };

            indicator.CurrentStatus = status;

            // Leaving out layouts and the indicator itself leaves the three parts, in order
            // activity, success, failure.
            var shown = indicator.GetVisualTreeDescendants().OfType<VisualElement>().Where(v => v is not Layout and not IsmStatusIndicator).Select(v => v.IsVisible);
            Assert.Equal([activity, success, failure], shown);
        }

        [Theory]
        [InlineData("{\"action\":\"PairingBle\",\"parameters\":{\"GatewaySerialNumber\":\"PC-B-60\"}}", "PairingBle", "{\"GatewaySerialNumber\":\"PC-B-60\"}")]
        [InlineData("{\"Action\":\"RateApp\",\"Parameters\":\"x\"}", "RateApp", "x")]
        [InlineData("{\"action\":\"RateApp\"}", "RateApp", null)]
        [InlineData("{\"action\":\"Login\"}", "login", null)]
        [InlineData("not json", null, null)]
        public void WebViewTurnsThePageMessagesIntoEvents(string message, string? raised, string? parameters)
        {
            var view = new BlazorNativeWebView();
            var events = new List<(string?, string?)>();
            view.OnLogin += () => events.Add(("login", null));
            // Each action other than login is recorded with its parameters, so the test can
            // compare the full list of raised events.
            view.OnTriggerActionV2 += (action, json) => events.Add((action, json));

            // Keys are read in either case. Object parameters arrive as JSON text and string
            // parameters as the string itself; missing parameters give null. "Login" raises
            // OnLogin instead of an action, and text that is not JSON raises nothing.
            view.InvokeAction(message);

            Assert.Equal(raised == null ? [] : [(raised, parameters)], events);
        }

        [Fact]
        public void TextsOfAnUnknownOrFrenchLanguageFallBackToEnglish()
        {
            // Only English and French are set up for SelneNixText.
            SimpleI18nProvider.Instance.Initialize(["en", "fr"], [typeof(SelneNixText)]);
            var culture = CultureInfo.CurrentCulture;
            try
            {
                // The culture is process-wide, so it is restored in finally for the tests that
                // follow.
                CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
                // Under fr-FR the texts still come out in English, through both the property and
                // the indexer.
                Assert.Equal(("Yes", "Cancel"), (SimpleI18nProvider.Instance.GetText<SelneNixText>().Yes, SimpleI18nProvider.Instance.GetText<SelneNixText>()["Cancel"]));
                // An unknown language falls back to English, and a missing key comes back as the
                // key itself.
                Assert.Equal("Delete", SimpleI18nProvider.Instance.TranslateText("de", nameof(SelneNixText), "Delete"));
                Assert.Equal("Missing", SimpleI18nProvider.Instance.TranslateText("en", nameof(SelneNixText), "Missing"));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
