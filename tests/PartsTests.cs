/*
 * Tests the busy progress bar and passphrase-protected storage. The bar test waits for the
 * interface dispatcher to catch up before reading IsIndeterminate. The protection tests cover a
 * round trip, a wrong passphrase, deletion together with the stored salt, and an empty passphrase.
 */
using System;
using System.Threading;
using NorthernLights;
using NorthernLights.Controls;
using NorthernLights.Encryption;
using Xunit;

public class ProgressBarTests
{
    /// <summary>
    /// Queues a marker behind whatever setting IsBusy queued. The dispatcher runs actions in order
    /// on one thread, so once the marker runs, the earlier update has been applied.
    /// </summary>
    static bool AfterDispatcher(MyPerformanceProgressBar bar)
    {
        using (var done = new ManualResetEventSlim())
        {
            bar.Dispatcher.BeginInvoke(done.Set);
            Assert.True(done.Wait(5000));
        }
        return bar.IsIndeterminate;
    }

    [Fact]
    public void IndeterminateFollowsIsBusy()
    {
        var bar = new MyPerformanceProgressBar();
        bar.IsBusy = true;
        Assert.True(AfterDispatcher(bar));
        bar.IsBusy = false;
        Assert.False(AfterDispatcher(bar));
    }
}

public class ProtectDataTests
{
    [Fact]
    public void SamePassphraseGivesTheItemBackAnotherDoesNot()
    {
        ProtectData.Protect("secret", "card", new Item { Name = "a", Count = 2 });
        Item back = ProtectData.Unprotect<Item>("secret", "card");
        Assert.Equal(("a", 2), (back.Name, back.Count));
        // A wrong passphrase is expected to throw rather than give back some value.
        Assert.ThrowsAny<Exception>(() => ProtectData.Unprotect<Item>("other", "card"));
    }

    [Fact]
    public void DeleteRemovesTheItemAndItsSalt()
    {
        ProtectData.Protect("secret", "pin", new Item { Name = "b" });
        Assert.True(ProtectData.Exists("pin"));
        // The salt is expected under the item's name plus _SALT, as Base64 of 400 bytes.
        Assert.Equal(400, Convert.FromBase64String(PersistentVariables.Get<string>("pin_SALT")).Length);
        ProtectData.Delete("pin");
        Assert.False(ProtectData.Exists("pin"));
        Assert.False(PersistentVariables.Exists("pin_SALT"));
    }

    [Fact]
    public void EmptyPassphraseStoresNothing()
    {
        // With an empty passphrase, Protect stores nothing and Unprotect gives null.
        ProtectData.Protect("", "empty", new Item { Name = "c" });
        Assert.False(ProtectData.Exists("empty"));
        Assert.Null(ProtectData.Unprotect<Item>("", "empty"));
    }
}
