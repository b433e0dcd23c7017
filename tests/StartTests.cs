/*
 * Checks scene start-up: product registration and types, the single IapManager instance, failed
 * store initialization, the loading block around a declined purchase, and that quitting clears the
 * static store controller.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class StartTests : SceneTest
{
    [Fact]
    public void SceneRegistersThe36ProductsAndASecondIapManagerDestroysItself()
    {
        Load();

        FieldInfo[] idFields = typeof(IapManager).GetFields().Where(field => field.Name.StartsWith("inapp_")).ToArray();
        Assert.Equal(36, idFields.Length);
        foreach (FieldInfo field in idFields)
        {
            // Only turret unlocks, coinx2 and no-ads are non-consumable; every other inapp_ field
            // must be registered as consumable.
            bool nonConsumable = field.Name.StartsWith("inapp_get_") || field.Name == "inapp_coinx2" || field.Name == "inapp_no_ads";
            Product product = Store().products.WithID((string)field.GetValue(IapManager.Instance));
            Assert.Equal(nonConsumable ? ProductType.NonConsumable : ProductType.Consumable, product.definition.type);
        }

        IapManager first = IapManager.Instance;
        IapManager second = new GameObject("IapManager").AddComponent<IapManager>();
        // A destroyed Unity object compares equal to null through Unity's overloaded ==, so this
        // checks that the second component destroyed itself while the first stays the instance.
        Assert.True(second == null);
        Assert.Same(first, IapManager.Instance);
    }

    [Fact]
    public void WithoutProductIdsTheStoreFailsToInitializeAndABuyIsNotInitialized()
    {
        Load(setProductIds: false);
        Assert.Contains("OnInitializeFailed InitializationFailureReason:NoProductsAvailable", log.ToString());

        Press(IapManager.Instance.BuyCoinx2);
        Assert.Contains("BuyProductID FAIL. Not initialized.", log.ToString());
        Assert.False(UIManager.Instance.loadingBlock.activeSelf);
    }

    [Fact]
    public void LoadingBlockShowsWhileABuyRunsAndADeclinedBuyGrantsNothing()
    {
        Load();

        // Without approvesPurchases set, the store declines; the loading block shows at once,
        // before any frame runs, and the decline hides it again.
        IapManager.Instance.BuyCoinx2();
        Assert.True(UIManager.Instance.loadingBlock.activeSelf);
        EngineLoop.RunUntilIdle(FrameTime);

        Assert.Contains("OnPurchaseFailed", log.ToString());
        Assert.False(UIManager.Instance.loadingBlock.activeSelf);
        Assert.False(Data.isCoin2Multi);
        Assert.True(UIManager.Instance.coinx2BuyButton.activeSelf);
    }

    [Fact]
    public void QuitClearsTheStoreAndANewSceneInitializesAgain()
    {
        Load();
        EngineLoop.Quit();
        Assert.Null(Store());

        Load();
        Assert.NotNull(Store());
    }
}
