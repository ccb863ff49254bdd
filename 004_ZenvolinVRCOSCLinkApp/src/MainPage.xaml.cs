using Zenvolin.VRC.OSCLink.App.Common;

namespace Zenvolin.VRC.OSCLink.App;

public partial class MainPage : ContentPage
{
    public MainPage()
    {
        // Must run first; it assigns the BlazorWebView field used below.
        InitializeComponent();

        // Show the test page when in development
        BlazorWebView.StartPath = Constants.Environment == "Development"
            ? "test"
            : "presets";
    }
}
