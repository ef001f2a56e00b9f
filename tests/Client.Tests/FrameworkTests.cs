using TeldeTix;
using TeldeTix.BFBLibInterop;
using TeldeTix.Mobile;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class FrameworkTests
{
    [Fact]
    public void RangesTakeTheirTypeFromTheirEnds()
    {
        Assert.Equal(Math.RangeType.Positive, new Math.Range(10, 20).Type);
        Assert.Equal(Math.RangeType.Empty, new Math.Range(5, 5).Type);
        var reversed = new Math.Range(20, 10);
        float ranged;
        // A reversed range maps from its first end: (12 - 20) / (10 - 20) = 0.8.
        Assert.True(reversed.TryClamp(12, out ranged));
        Assert.Equal(0.8f, ranged, 3);
        // TryClamp refuses a value outside the ends, while Clamp below caps it at 1.
        Assert.False(reversed.TryClamp(25, out ranged));
        Assert.Equal(1f, new Math.Range(10, 20).Clamp(25));
    }

    [Fact]
    public void GraphAxisRoundsTheStepAndCoversTheRange()
    {
        var axis = Calc.GetGraphAxisParams(0, 100, 6, 0);
        Assert.Equal(20f, axis.increment);
        Assert.True(axis.min <= 0 && axis.max >= 100);
        Assert.Equal(0, Calc.GetGraphAxisParams(5, 5, 6, 0).numLabels);
    }

    [Fact]
    public void SVStringsRoundTripUtf8AndFreeOnce()
    {
        var text = SVString.Alloc("é");
        // Length counts UTF-8 bytes, and é takes two.
        Assert.Equal(2, text.Length);
        Assert.Equal("é", (string)text);
        Assert.True(SVString.TryFree(ref text));
        Assert.False(SVString.TryFree(ref text));
        Assert.Null((string)SVString.Alloc(null));
        Assert.Equal("", (string)SVString.Alloc(""));
    }

    [Fact]
    public void NavKeepsTheSectionHistory()
    {
        // Nav.instance is shared by every test, one reason the assembly turns parallel runs off.
        Nav.instance.SetCurrentSection(Nav.Section.ChooseUser);
        Nav.instance.SetCurrentSection(Nav.Section.MainMenu);
        Assert.Equal(Nav.Section.MainMenu, Nav.instance.GetCurrentSection());
        Assert.Equal(Nav.Section.ChooseUser, Nav.instance.GetLastSection());
    }
}
