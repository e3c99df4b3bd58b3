using System;
using System.Collections.Generic;
using System.Linq;
using MiriZa.SDK.Connectivity;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("InProcessOrder", "Game.Tests")]

/// <summary>
/// The game has one NetworkManager a process: AccountTests boots the whole game in the test process
/// first; the protocol and shop tests, last, replace that manager with their own.
/// </summary>
public class InProcessOrder : ITestCollectionOrderer
{
    public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections) =>
        collections.OrderBy(c => c.DisplayName.Contains("AccountTests") ? 0 : c.DisplayName.Contains("ProtocolTests") || c.DisplayName.Contains("ShopTests") ? 2 : 1)
            .ThenBy(c => c.DisplayName);

    /// <summary>Removes the live NetworkManager and its contracts, so that a test can make its own.</summary>
    public static void DropNetworkManager()
    {
        if (NetworkManager.Instance != null)
            UnityEngine.Object.DestroyImmediate(NetworkManager.Instance.gameObject);
        App.Network.Dispose();
    }
}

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
        // The request's object is gone once it has answered.
        Engine.Frame();
        Assert.Null(GameObject.Find("WWWHelper"));

        run.StopServer();
        page = error = null;
        WWWHelper.Request(run.ServerListUrl, t => page = t, e => error = e);
        RunFrames(() => page != null || error != null, 15);
        Assert.Null(page);
        Assert.False(string.IsNullOrEmpty(error));
    }
}
