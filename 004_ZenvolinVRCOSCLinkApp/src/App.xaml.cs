using Zenvolin.VRC.OSCLink.App.Xaml;

namespace Zenvolin.VRC.OSCLink.App;

public partial class App : Application
{
    public App()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The window shows the main page, with the OSC status badge in its title bar.
    /// </summary>
    protected override Window CreateWindow(IActivationState? activationState) => new(new MainPage())
    {
        Title = "OSCLink",
        TitleBar = new TitleBar { TrailingContent = new OscServerStatsBadge() },
    };
}
