/*
 * Checks how a NoADS purchase is granted and reported in four receipt server cases: one that
 * verifies, a forged payload passed straight to ProcessPurchase, no listener at all, and a
 * listener that stops answering. A verified receipt is the only case that reports revenue to
 * AppsFlyer; the others grant or refuse without it.
 */
using System.Net;
using System.Threading;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class ReceiptTests : SceneTest
{
    void BuyNoADSThrough(string url)
    {
        Load(url);
        StoreAccount.approvesPurchases = true;
        Press(IapManager.Instance.BuyNoADS);
    }

    [Fact]
    public void AVerifiedReceiptGrantsAndReportsTheRevenue()
    {
        BuyNoADSThrough(receiptServerUrl);
        Assert.Contains("영수증 일치", log.ToString());
        Assert.True(Data.isRemoveAds);
        Assert.Equal(new[] { "inapp_no_ads" }, Tracker.purchases);
        // Adbrix gets the store price in KRW, while AppsFlyer gets the USD revenue for the same
        // product.
        Assert.Equal(new[] { "inapp_no_ads inapp_no_ads \"No ADS\" 1100 KRW UnConsume" }, Adbrix.sent);
        Assert.Equal(new[] { "af_purchase af_content_id=inapp_no_ads af_content_type=UnConsume af_revenue=0.99 af_currency=USD" }, AppsFlyer.sent);
    }

    [Fact]
    public void AReceiptWithAPayloadTheServerDidNotIssueGrantsNothing()
    {
        Load();
        ProductDefinition definition = new ProductDefinition("inapp_no_ads", "inapp_no_ads", ProductType.NonConsumable);
        // Calls ProcessPurchase directly with a receipt whose payload the receipt server never
        // issued, bypassing the store.
        IapManager.Instance.ProcessPurchase(new PurchaseEventArgs(new Product(definition, "{\"Payload\":\"forged\"}")));
        EngineLoop.RunUntilIdle(FrameTime);

        Assert.False(Data.isRemoveAds);
        Assert.True(UIManager.Instance.unverifiedOrderPopup.activeSelf);
        Assert.Empty(AppsFlyer.sent);
    }

    [Fact]
    public void WithNoReceiptServerTheBuyIsGrantedWithoutRevenue()
    {
        // FreePort releases its port, so nothing listens there and the receipt request cannot
        // connect.
        BuyNoADSThrough("http://127.0.0.1:" + FreePort() + "/v2/receipt");
        Assert.True(Data.isRemoveAds);
        Assert.Equal(new[] { "inapp_no_ads" }, Tracker.purchases);
        Assert.Empty(AppsFlyer.sent);
    }

    [Fact]
    public void WithAReceiptServerThatNeverAnswersTheBuyIsGrantedAfterTenSeconds()
    {
        int port = FreePort();
        using HttpListener silent = new HttpListener();
        silent.Prefixes.Add("http://127.0.0.1:" + port + "/");
        silent.Start();
        // Answers the first request with a one-byte body, then accepts the second and leaves it
        // open without a response.
        new Thread(() =>
        {
            HttpListenerContext context = silent.GetContext();
            context.Response.Close(new byte[] { (byte)'p' }, false);
            silent.GetContext();
        }) { IsBackground = true }.Start();

        float frames = 0;
        Load("http://127.0.0.1:" + port + "/v2/receipt");
        StoreAccount.approvesPurchases = true;
        IapManager.Instance.BuyNoADS();
        // frames counts simulated seconds, FrameTime per frame; the sleep gives the listener
        // thread real time, and the grant must land after 10 to 11 simulated seconds.
        while (!Data.isRemoveAds)
        {
            Thread.Sleep(20);
            EngineLoop.RunFrame(FrameTime);
            frames += FrameTime;
        }
        Assert.InRange(frames, 10f, 11f);
        Assert.Empty(AppsFlyer.sent);
    }
}
