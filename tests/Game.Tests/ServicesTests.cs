using System;
using MiriZa.SDK.Connectivity;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ServicesTests
{
    static void RunFrames(Func<bool> done, int seconds)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (!done() && DateTime.UtcNow < end)
        {
            Engine.Frame();
            System.Threading.Thread.Sleep(15);
        }
    }

    [Fact]
    public void ConnectivityCheckerReportsConnectedWhenItsTargetAnswers()
    {
        Environment.SetEnvironmentVariable("CONNECTIVITY_PING_IP", "127.0.0.1");
        bool? connected = null;
        ConnectivityChecker.Init(c => connected = c);
        RunFrames(() => connected != null, 15);
        Assert.True(connected);
        Assert.Equal(ConnectivityChecker.ConnectionState.Connected, ConnectivityChecker.State);
    }

    [Fact]
    public void WWWHelperReturnsThePageOrAnError()
    {
        using var run = new GameRun();
        string page = null, error = null;
        WWWHelper.Request(run.ServerListUrl + "?bundleCode=19", t => page = t, e => error = e);
        RunFrames(() => page != null || error != null, 15);
        Assert.Null(error);
        Assert.Contains("\"clusters\"", page);

        run.StopServer();
        page = error = null;
        WWWHelper.Request(run.ServerListUrl, t => page = t, e => error = e);
        RunFrames(() => page != null || error != null, 15);
        Assert.Null(page);
        Assert.False(string.IsNullOrEmpty(error));
    }
}
