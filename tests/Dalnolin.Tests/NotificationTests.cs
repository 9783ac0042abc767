using Dalnolin.Data;
using Xunit;

public class NotificationTests
{
    [Fact]
    public void Title_IsTheTypesText_WithPlaceholdersFilledFromParameters()
    {
        var notification = new Notification("n1", "u1", "GoldRecived", new[] { "50" }, "2024-01-01", false);

        Assert.Equal("You received 50 gold", notification.title);
    }

    [Fact]
    public void Title_OfSoldObject_TranslatesTheObjectAndShowsTheAmountOver10To8()
    {
        // "Artifact" is a key whose text ("Stone") differs from it, so the lookup shows.
        var notification = new Notification("n1", "u1", "MSG_OBJ_SOLD", new[] { "Artifact", "250000000" }, "2024-01-01", false);

        Assert.Equal("Your Stone was sold for 2.5 fragments.", notification.title);
    }
}
