using AldeRo.Pages;

namespace AldeRo;

public partial class App : Application
{
    readonly NavigationPage _navigationPage;

    public App()
    {
        InitializeComponent();

        var mainPage = new PublicPage();
        _navigationPage = new NavigationPage(mainPage);
        mainPage.NavigationRequested += PublicPage_NavigationRequested;

        MainPage = _navigationPage;
    }

    /// <summary>
    /// This is async void because it handles an event, so exceptions thrown after the first await
    /// are not returned to any caller.
    /// </summary>
    async void PublicPage_NavigationRequested()
    {
        var webViewPage = new WebViewPage();

        // The page must be pushed before navigating, because navigating an unshown page would run
        // before its WebView is loaded.
        await _navigationPage.Navigation.PushAsync(webViewPage);

        // Permet de s'assurer que la WebView est bien chargée avant de lancer la navigation
        await webViewPage.NavigateAsync();
    }
}
