using CommunityToolkit.Maui.Views;
using SelneNix.Utils;

namespace SelneNix.Controls.Popup;

public static class PopupMessage
{
    /// <summary>
    /// Shows the message in a <see cref="SimplePopup"/> over the element's page (the window's page when the element
    /// is on none) and completes when the popup closes.
    /// </summary>
    public static async Task ShowPopupMessageAsync(this Element element, string message, bool showOkButton = false)
    {
        var page = element as Page ?? element.GetParentElement<Page>() ?? Application.Current?.Windows.FirstOrDefault()?.Page;
        if (page == null)
        {
            throw new InvalidOperationException("No page to show the popup on");
        }

        await page.ShowPopupAsync(new SimplePopup(message, showOkButton));
    }
}
