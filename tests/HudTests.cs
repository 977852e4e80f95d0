using UnityEngine;
using Xunit;

public class HudTests : GameTest
{
    [Fact]
    public void HTogglesTheHud()
    {
        Start();

        Hold(0.05f, KeyCode.H);
        Assert.True(Settings.HideHUD);
        Hold(0.05f, KeyCode.H);
        Assert.False(Settings.HideHUD);
    }
}
