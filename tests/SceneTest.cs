/*
 * Gives each test a fresh scene with its own temporary save folder, a cleared store account and
 * analytics lists, a receipt server on a free loopback port, and captured console output; Dispose
 * undoes all of it. Tests call Load, then Press for each button, which runs the engine until idle
 * so store and network callbacks finish before the asserts.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Percent.Event;
using UnityEngine;
using UnityEngine.Purchasing;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

// Each test loads the example's scene with its own save folder, store account and receipt server stand-in.
public abstract class SceneTest : IDisposable
{
    protected const float FrameTime = 0.02f;
    protected readonly StringWriter log = new StringWriter();
    protected readonly string receiptServerUrl;
    readonly TextWriter console = Console.Out;
    readonly string dataPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    readonly ReceiptServer receiptServer;

    protected SceneTest()
    {
        // Console output goes to log so tests can assert on store and sound messages.
        Console.SetOut(log);
        Application.persistentDataPath = dataPath;
        StoreAccount.Clear();
        AppsFlyer.sent.Clear();
        Adbrix.sent.Clear();
        int port = FreePort();
        receiptServer = new ReceiptServer(port);
        receiptServerUrl = "http://127.0.0.1:" + port + "/v2/receipt";
    }

    public void Dispose()
    {
        EngineLoop.Quit();
        receiptServer.Dispose();
        Console.SetOut(console);
        Application.platform = RuntimePlatform.LinuxPlayer;
        Directory.Delete(dataPath, true);
    }

    protected static int FreePort()
    {
        // Port 0 lets the OS pick a free port, which is released again before being returned.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    protected void Load(string url = null, bool setProductIds = true)
    {
        // A null url falls back to this test's receipt server.
        Scene.Load(url ?? receiptServerUrl, setProductIds);
        EngineLoop.RunUntilIdle(FrameTime);
    }

    // A restart that lost the player's saved data.
    protected void RestartWithoutSavedData()
    {
        EngineLoop.Quit();
        File.Delete(Path.Combine(dataPath, "playerData.json"));
        Load();
    }

    protected static void Press(Action button)
    {
        button();
        EngineLoop.RunUntilIdle(FrameTime);
    }

    protected static IStoreController Store()
    {
        // The store controller is a private static field, read by reflection; it is null after
        // EngineLoop.Quit.
        return (IStoreController)typeof(IapManager).GetField("m_StoreController", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
    }

    protected static PlayerData Data
    {
        get { return PlayerInfo.Instance.myData; }
    }

    protected static PercentTracker Tracker
    {
        get { return IapManager.Instance.GetComponent<PercentTracker>(); }
    }
}
