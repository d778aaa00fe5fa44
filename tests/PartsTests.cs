using System.Threading;
using NorthernLights.Controls;
using Xunit;

public class ProgressBarTests
{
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
