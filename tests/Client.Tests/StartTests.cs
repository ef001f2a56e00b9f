using Xunit;

public class StartTests
{
    [Fact]
    public void ConnectSceneShowsTheConnectButtonAndQuits()
    {
        string printed = PlayerRun.Run("frames 2\nscreen\nquit\n", authenticated: false);
        Assert.Contains("Button 0,0,1280,23 Connect", printed);
    }
}
