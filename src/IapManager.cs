/*
 * Runs in-app purchasing for the game through Unity IAP. One persistent instance registers every
 * product with the store, starts purchases, checks each receipt with a remote receipt server and
 * then grants the bought item in player data. A purchase flows from BuyProductID to GetPayload,
 * which fetches a payload and starts the store purchase, then to the store's ProcessPurchase
 * callback and PostReceipt. PostReceipt posts the receipt and, unless the server answers "false",
 * hands over to inappResult for the grant and the tracking events. The store controller and
 * extension provider are static and shared across scenes, and the buy and restore calls need
 * InitializePurchasing and OnInitialized to have run first. The loadingBlockOn and loadingBlockOff
 * delegates bracket these operations so the UI can block input while they are pending.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;
/// <summary>
/// Singleton MonoBehaviour that is also the IStoreListener passed to UnityPurchasing.Initialize, so
/// the store's initialize, purchase and failure callbacks all arrive on this instance.
/// </summary>
public class IapManager : MonoBehaviour, IStoreListener
{
    #region 인앱 인덱스 설정

    /// <summary>
    /// Looked up in Awake from the same GameObject, and only on the instance that survives as the
    /// singleton. It may be null, so every use in inappResult checks it first.
    /// </summary>
    private Percent.Event.PercentTracker percentTracker;

    /// <summary>
    /// Product id strings are set in the inspector. Each one serves as both the Unity IAP product
    /// id and its GooglePlay store id in InitializePurchasing. inappResult matches purchased
    /// products against these same fields with an ordinal comparison, so the values must be
    /// distinct and must match the store entries exactly, case included.
    /// </summary>
    [Header("etc")]
    public string inapp_coinx2;
    public string inapp_no_ads;

    /// <summary>
    /// Turret unlock products, registered as NonConsumable. The store therefore keeps their
    /// receipts, which RestoreCheck reads later to grant the turrets again.
    /// </summary>
    [Header("get turret")]
    public string inapp_get_guided_single;
    public string inapp_get_guided_multi;
    public string inapp_get_slow;
    public string inapp_get_drill;
    public string inapp_get_flytrap;
    public string inapp_get_airexplosion;
    public string inapp_get_airdot;
    public string inapp_get_crowdcontrol;
    public string inapp_get_gravity;
    public string inapp_get_ghost;
    public string inapp_get_smite;
    public string inapp_get_airbomb;
    public string inapp_get_flamethrower;
    public string inapp_get_mine;
    public string inapp_get_podlaser;

    /// <summary>
    /// Turret upgrade products, registered as Consumable. Each purchase makes inappResult call
    /// LevelUp five times for the matching turret.
    /// </summary>
    [Header("upgrade turret")]
    public string inapp_upgrade_guided_single;
    public string inapp_upgrade_guided_multi;
    public string inapp_upgrade_slow;
    public string inapp_upgrade_drill;
    public string inapp_upgrade_flytrap;
    public string inapp_upgrade_airexplosion;
    public string inapp_upgrade_airdot;
    public string inapp_upgrade_crowdcontrol;
    public string inapp_upgrade_gravity;
    public string inapp_upgrade_ghost;
    public string inapp_upgrade_smite;
    public string inapp_upgrade_airbomb;
    public string inapp_upgrade_flamethrower;
    public string inapp_upgrade_mine;
    public string inapp_upgrade_podlaser;

    /// <summary>
    /// Bundle products, registered as Consumable. Each grants a fixed set of turrets: ones already
    /// owned gain five levels and the rest are unlocked. The hot-time field pays out the same
    /// turrets as the level2_5 bundle, plus a BuyRedPackHotTime call.
    /// </summary>
    [Header("package")]
    public string inapp_package_level2;
    public string inapp_package_level3;
    public string inapp_package_level2_5;

    public string inapp_package_red_hottime;

    /// <summary>
    /// Base address of the receipt server. GetPayload appends "/payload" to it and PostReceipt
    /// appends "/v/unityIAP".
    /// </summary>
    [Header("receipt server")]
    public string receiptServerUrl = "https://receipts.example/v2/receipt/percent/android";

    #endregion
    /// <summary>
    /// Static, so an initialized store outlives any single instance and Start skips
    /// re-initialization once it exists. It is set only by OnInitialized and cleared in
    /// OnApplicationQuit.
    /// </summary>
    private static IStoreController m_StoreController;
    /// <summary>
    /// Needed alongside the controller for IsInitialized, and used by RestorePurchases to reach the
    /// Apple extension.
    /// </summary>
    private static IExtensionProvider m_StoreExtensionProvider;
    private static IapManager sInstance;
    /// <summary>
    /// Holds the first instance that ran Awake; later copies are destroyed. The setter body is
    /// empty, so assigning to the property changes nothing.
    /// </summary>
    public static IapManager Instance
    {
        get { return sInstance; }
        private set { }
    }

    /// <summary>
    /// Optional UI hooks, each invoked only when non-null. Buy and restore calls start by invoking
    /// loadingBlockOn, and the ending, failing and timeout paths invoke loadingBlockOff.
    /// </summary>
    public System.Action loadingBlockOn;
    public System.Action loadingBlockOff;

    /// <summary>
    /// Keeps the first instance and destroys any later copy, for example one placed in a scene that
    /// is loaded again.
    /// </summary>
    private void Awake()
    {
        if (sInstance == null)
        {
            percentTracker = GetComponent<Percent.Event.PercentTracker>();

            sInstance = this;
            // DontDestroyOnLoad keeps this object, and with it the store listener, alive across
            // scene loads.
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            // Destroys the whole duplicate GameObject, not just this component.
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Starts initialization only while no store controller exists. Because the controller is
    /// static, a later instance does not register the catalogue again.
    /// </summary>
    private void Start()
    {
        if(m_StoreController == null)
        {
            InitializePurchasing();
        }
    }

    /// <summary>
    /// Builds the product catalogue from the inspector ids and starts asynchronous store
    /// initialization. The result arrives later in OnInitialized or OnInitializeFailed on this
    /// object. It is public, so it can be called again after a failed initialization.
    /// </summary>
    public void InitializePurchasing()
    {
        // Returns early only when both the controller and the extension provider are set. If
        // either is null, the catalogue is rebuilt and Initialize is called again.
        if (IsInitialized())
        {
            Debug.Log("init return");
            return;
        }


        // The standard purchasing module selects the store for the running platform. Every product
        // below maps its id to the same string for the "GooglePlay" store.
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        // The coin doubler and ad removal are NonConsumable. Their receipts persist, so
        // RestoreCheck can read hasReceipt for them.
        builder.AddProduct(inapp_coinx2, ProductType.NonConsumable, new IDs()
        {
            {inapp_coinx2, "GooglePlay"}
            
        });
        builder.AddProduct(inapp_no_ads, ProductType.NonConsumable, new IDs()
        {
            {inapp_no_ads, "GooglePlay"}

        });

        // Fifteen turret unlocks, one for each case in BuyGetTurret and each checked again in
        // RestoreCheck.
        builder.AddProduct(inapp_get_guided_single, ProductType.NonConsumable, new IDs()
        {
            {inapp_get_guided_single, "GooglePlay"}

        });
        builder.AddProduct(inapp_get_guided_multi, ProductType.NonConsumable, new IDs()
        {
            {inapp_get_guided_multi, "GooglePlay"}

        });
        builder.AddProduct(inapp_get_slow, ProductType.NonConsumable, new IDs()
        {
            {inapp_get_slow, "GooglePlay"}

        });
        builder.AddProduct(inapp_get_drill, ProductType.NonConsumable, new IDs()
        {
            {inapp_get_drill, "GooglePlay"}

        });
        builder.AddProduct(inapp_get_flytrap, ProductType.NonConsumable, new IDs()
        {
            {inapp_get_flytrap, "GooglePlay"}

        });
        builder.AddProduct(inapp_get_airexplosion, ProductType.NonConsumable, new IDs()
        {
            {inapp_get_airexplosion, "GooglePlay"}

        });
        builder.AddProduct(inapp_get_airdot, ProductType.NonConsumable, new IDs()
        {
            {inapp_get_airdot, "GooglePlay"}

        });
        builder.AddProduct(inapp_get_crowdcontrol, ProductType.NonConsumable, new IDs()
        {
            {inapp_get_crowdcontrol, "GooglePlay"}

        });
        builder.AddProduct(inapp_get_gravity, ProductType.NonConsumable, new IDs()
        {
            {inapp_get_gravity, "GooglePlay"}

        });
        builder.AddProduct(inapp_get_ghost, ProductType.NonConsumable, new IDs()
        {
            {inapp_get_ghost, "GooglePlay"}

        });
        builder.AddProduct(inapp_get_smite, ProductType.NonConsumable, new IDs()
        {
            {inapp_get_smite, "GooglePlay"}

        });
        builder.AddProduct(inapp_get_airbomb, ProductType.NonConsumable, new IDs()
        {
            {inapp_get_airbomb, "GooglePlay"}

        });
        builder.AddProduct(inapp_get_mine, ProductType.NonConsumable, new IDs()
        {
            {inapp_get_mine, "GooglePlay"}

        });
        builder.AddProduct(inapp_get_flamethrower, ProductType.NonConsumable, new IDs()
        {
            {inapp_get_flamethrower, "GooglePlay"}

        });
        builder.AddProduct(inapp_get_podlaser, ProductType.NonConsumable, new IDs()
        {
            {inapp_get_podlaser, "GooglePlay"}

        });

        // Upgrades are Consumable, so the same product can be bought repeatedly. Each purchase is
        // granted once in inappResult, and RestoreCheck does not look at these products.
        builder.AddProduct(inapp_upgrade_guided_single, ProductType.Consumable, new IDs()
        {
            {inapp_upgrade_guided_single, "GooglePlay"}

        });
        builder.AddProduct(inapp_upgrade_guided_multi, ProductType.Consumable, new IDs()
        {
            {inapp_upgrade_guided_multi, "GooglePlay"}

        });
        builder.AddProduct(inapp_upgrade_slow, ProductType.Consumable, new IDs()
        {
            {inapp_upgrade_slow, "GooglePlay"}

        });
        builder.AddProduct(inapp_upgrade_drill, ProductType.Consumable, new IDs()
        {
            {inapp_upgrade_drill, "GooglePlay"}

        });
        builder.AddProduct(inapp_upgrade_flytrap, ProductType.Consumable, new IDs()
        {
            {inapp_upgrade_flytrap, "GooglePlay"}

        });
        builder.AddProduct(inapp_upgrade_airexplosion, ProductType.Consumable, new IDs()
        {
            {inapp_upgrade_airexplosion, "GooglePlay"}

        });
        builder.AddProduct(inapp_upgrade_airdot, ProductType.Consumable, new IDs()
        {
            {inapp_upgrade_airdot, "GooglePlay"}

        });
        builder.AddProduct(inapp_upgrade_crowdcontrol, ProductType.Consumable, new IDs()
        {
            {inapp_upgrade_crowdcontrol, "GooglePlay"}

        });
        builder.AddProduct(inapp_upgrade_gravity, ProductType.Consumable, new IDs()
        {
            {inapp_upgrade_gravity, "GooglePlay"}

        });
        builder.AddProduct(inapp_upgrade_ghost, ProductType.Consumable, new IDs()
        {
            {inapp_upgrade_ghost, "GooglePlay"}

        });
        builder.AddProduct(inapp_upgrade_smite, ProductType.Consumable, new IDs()
        {
            {inapp_upgrade_smite, "GooglePlay"}

        });
        builder.AddProduct(inapp_upgrade_airbomb, ProductType.Consumable, new IDs()
        {
            {inapp_upgrade_airbomb, "GooglePlay"}

        });
        builder.AddProduct(inapp_upgrade_mine, ProductType.Consumable, new IDs()
        {
            {inapp_upgrade_mine, "GooglePlay"}

        });
        builder.AddProduct(inapp_upgrade_flamethrower, ProductType.Consumable, new IDs()
        {
            {inapp_upgrade_flamethrower, "GooglePlay"}

        });
        builder.AddProduct(inapp_upgrade_podlaser, ProductType.Consumable, new IDs()
        {
            {inapp_upgrade_podlaser, "GooglePlay"}

        });

        // Bundles are Consumable as well. They are granted only through inappResult and are never
        // replayed by RestoreCheck.
        builder.AddProduct(inapp_package_level2, ProductType.Consumable, new IDs()
        {
            {inapp_package_level2, "GooglePlay"}

        });
        builder.AddProduct(inapp_package_level3, ProductType.Consumable, new IDs()
        {
            {inapp_package_level3, "GooglePlay"}

        });
        builder.AddProduct(inapp_package_level2_5, ProductType.Consumable, new IDs()
        {
            {inapp_package_level2_5, "GooglePlay"}

        });

        builder.AddProduct(inapp_package_red_hottime, ProductType.Consumable, new IDs()
        {
            {inapp_package_red_hottime, "GooglePlay"}

        });
        // Sets the Google Play public key in the Google Play configuration of this builder before
        // Initialize is called.
        builder.Configure<IGooglePlayConfiguration>().SetPublicKey(
            "YOUR_GOOGLE_PLAY_PUBLIC_KEY"
        );

        // Passes this object as the listener. Initialization runs asynchronously, so purchases
        // attempted before OnInitialized fail the IsInitialized check.
        UnityPurchasing.Initialize(this, builder);
    }

    /// <summary>
    /// True only after OnInitialized has stored both the controller and the extension provider.
    /// Every call writes two debug lines, one for each reference.
    /// </summary>
    private bool IsInitialized()
    {
        Debug.Log("m_StoreExtensionProvider : " + (m_StoreController != null));
        Debug.Log("m_StoreExtensionProvider : " + (m_StoreExtensionProvider != null));
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }

    /// <summary>
    /// Thin wrappers that pass one inspector product id to BuyProductID, which suits UI button
    /// events that take no arguments.
    /// </summary>
    public void BuyCoinx2()
    {
        BuyProductID(inapp_coinx2);
    }

    public void BuyNoADS()
    {
        BuyProductID(inapp_no_ads);
    }

    /// <summary>
    /// Bundle wrappers. BuyPackageLevel2_5HotTime buys the hot-time product, which inappResult
    /// grants like the level2_5 bundle and then extends with the hot-time calls.
    /// </summary>
    public void BuyPackageLevel2()
    {
        BuyProductID(inapp_package_level2);
    }
    public void BuyPackageLevel3()
    {
        BuyProductID(inapp_package_level3);
    }
    public void BuyPackageLevel2_5()
    {
        BuyProductID(inapp_package_level2_5);
    }
    public void BuyPackageLevel2_5HotTime()
    {
        BuyProductID(inapp_package_red_hottime);
    }

    /// <summary>
    /// Maps a turret enum value to its unlock product. ICEROAD maps to the slow id, PASS to the
    /// ghost id and ROTATELASER to the podlaser id. An enum value with no case does nothing at all,
    /// not even invoking loadingBlockOn.
    /// </summary>
    public void BuyGetTurret(ETURRET turretType)
    {
        switch(turretType)
        {
            case ETURRET.GUIDED_SINGLE:
                BuyProductID(inapp_get_guided_single);
                break;
            case ETURRET.GUIDED_MULTIPLE:
                BuyProductID(inapp_get_guided_multi);
                break;
            case ETURRET.ICEROAD:
                BuyProductID(inapp_get_slow);
                break;
            case ETURRET.DRILL:
                BuyProductID(inapp_get_drill);
                break;
            case ETURRET.FLYTRAP:
                BuyProductID(inapp_get_flytrap);
                break;
            case ETURRET.AIREXPLOSION:
                BuyProductID(inapp_get_airexplosion);
                break;
            case ETURRET.AIRDOT:
                BuyProductID(inapp_get_airdot);
                break;
            case ETURRET.CROWDCONTROL:
                BuyProductID(inapp_get_crowdcontrol);
                break;
            case ETURRET.GRAVITY:
                BuyProductID(inapp_get_gravity);
                break;
            case ETURRET.PASS:
                BuyProductID(inapp_get_ghost);
                break;
            case ETURRET.SMITE:
                BuyProductID(inapp_get_smite);
                break;
            case ETURRET.AIRBOMB:
                BuyProductID(inapp_get_airbomb);
                break;
            case ETURRET.MINE:
                BuyProductID(inapp_get_mine);
                break;
            case ETURRET.FLAMETHROWER:
                BuyProductID(inapp_get_flamethrower);
                break;
            case ETURRET.ROTATELASER:
                BuyProductID(inapp_get_podlaser);
                break;
        }
    }
    /// <summary>
    /// Same turret-to-id mapping as BuyGetTurret, but to the Consumable upgrade ids. Unmatched
    /// values are likewise ignored.
    /// </summary>
    public void BuyUpgradeTurret(ETURRET turretType)
    {
        switch (turretType)
        {
            case ETURRET.GUIDED_SINGLE:
                BuyProductID(inapp_upgrade_guided_single);
                break;
            case ETURRET.GUIDED_MULTIPLE:
                BuyProductID(inapp_upgrade_guided_multi);
                break;
            case ETURRET.ICEROAD:
                BuyProductID(inapp_upgrade_slow);
                break;
            case ETURRET.DRILL:
                BuyProductID(inapp_upgrade_drill);
                break;
            case ETURRET.FLYTRAP:
                BuyProductID(inapp_upgrade_flytrap);
                break;
            case ETURRET.AIREXPLOSION:
                BuyProductID(inapp_upgrade_airexplosion);
                break;
            case ETURRET.AIRDOT:
                BuyProductID(inapp_upgrade_airdot);
                break;
            case ETURRET.CROWDCONTROL:
                BuyProductID(inapp_upgrade_crowdcontrol);
                break;
            case ETURRET.GRAVITY:
                BuyProductID(inapp_upgrade_gravity);
                break;
            case ETURRET.PASS:
                BuyProductID(inapp_upgrade_ghost);
                break;
            case ETURRET.SMITE:
                BuyProductID(inapp_upgrade_smite);
                break;
            case ETURRET.AIRBOMB:
                BuyProductID(inapp_upgrade_airbomb);
                break;
            case ETURRET.MINE:
                BuyProductID(inapp_upgrade_mine);
                break;
            case ETURRET.FLAMETHROWER:
                BuyProductID(inapp_upgrade_flamethrower);
                break;
            case ETURRET.ROTATELASER:
                BuyProductID(inapp_upgrade_podlaser);
                break;
        }
    }

    /// <summary>
    /// Starts a purchase. It turns the loading block on, then checks that the store is initialized
    /// and that the product is known and purchasable. It then sets isBuy and leaves the actual
    /// store call to the GetPayload coroutine. Both failure branches turn the loading block off and
    /// return without contacting the store.
    /// </summary>
    private void BuyProductID(string productId)
    {
        if(loadingBlockOn != null)
        {
            loadingBlockOn();
        }

        if (IsInitialized())
        {
            // WithID returns null when the id is not in the store's product list.
            // availableToPurchase is false when the store could not offer the product.
            Product product = m_StoreController.products.WithID(productId);

            if(product != null && product.availableToPurchase)
            {
                Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                
                // Marks this transaction as one the player started, so inappResult sends tracking
                // events for it. inappResult clears the flag after granting, and PostReceipt
                // clears it when the server rejects the receipt.
                isBuy = true;
                // The store purchase is not started here. GetPayload calls InitiatePurchase only
                // after the payload request finishes, either way.
                StartCoroutine(GetPayload(product));
            }
            else
            {
                if (loadingBlockOff != null)
                {
                    loadingBlockOff();
                }
                Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
            }
        }
        else
        {
            Debug.Log("BuyProductID FAIL. Not initialized.");
            if (loadingBlockOff != null)
            {
                loadingBlockOff();
            }
        }
    }

    /// <summary>
    /// Asks the Apple store to restore past transactions. It acts only on iPhone and macOS players;
    /// elsewhere it lifts the loading block and logs the platform.
    /// </summary>
    public void RestorePurchases()
    {
        if (loadingBlockOn != null)
        {
            loadingBlockOn();
        }

        // Checked before the platform test, so an uninitialized store ends here on every platform.
        if (!IsInitialized())
        {
            Debug.Log("RestorePurchases FAIL. Not initialized.");
            if (loadingBlockOff != null)
            {
                loadingBlockOff();
            }
            return;
        }

        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            Debug.Log("RestorePurchases started ...");

            // Restored items come back through ProcessPurchase as ordinary purchase callbacks.
            // isBuy is false for them, so inappResult grants them without tracking events. This
            // callback only reports whether the restore request itself finished.
            var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
            apple.RestoreTransactions((result) => {
                Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
                // On success it plays the purchase sound and refreshes the in-app UI. Both
                // outcomes lift the loading block.
                if (result)
                {
                    AudioManager.Instance.PlaySFX("ui_inapp_buy");

                    Debug.Log("****************\t\t\tRestore Successsss\t\t\t****************");
                    UIManager.Instance.InAppHelperRefresh();

                    if (loadingBlockOff != null)
                    {
                        loadingBlockOff();
                    }
                }
                else
                {
                    Debug.Log("****************\t\t\tRestore Failedddddd\t\t\t****************");
                    if (loadingBlockOff != null)
                    {
                        loadingBlockOff();
                    }
                }
            });
        }
        else
        {
            // Other platforms only lift the block and log; they rely on RestoreCheck instead.
            if (loadingBlockOff != null)
            {
                loadingBlockOff();
            }
            Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
        }
    }

    /// <summary>
    /// Replays NonConsumable entitlements from receipts the store already holds, without contacting
    /// the receipt server. For each product with a receipt, it calls the same PlayerInfo and
    /// UIManager methods a fresh purchase would. It returns true whenever the store is initialized,
    /// even if no receipt was found, and false otherwise.
    /// </summary>
    public bool RestoreCheck()
    {
        if (loadingBlockOn != null)
        {
            loadingBlockOn();
        }
        // The check below runs synchronously, but the loading block stays up for one second and is
        // then lifted by this coroutine, whatever the result.
        StartCoroutine(RestoreCheckDirection());

        // Stays false when the store is not initialized, and in that case none of the checks below
        // run.
        bool blResult = false;
        if (IsInitialized())
        {
            Product product;

            // A product missing from the catalogue yields null and is skipped, like one without a
            // receipt.
            product = m_StoreController.products.WithID(inapp_coinx2);
            // hasReceipt is true when the store holds a receipt for the product; for these
            // NonConsumables that marks a past purchase.
            if (product != null && product.hasReceipt == true)
            {
                PlayerInfo.Instance.BuyCoin2Multi();
                UIManager.Instance.InAppBuyCoinSuccess();
                product = null;
            }
            product = m_StoreController.products.WithID(inapp_no_ads);
            if (product != null && product.hasReceipt == true)
            {
                // Sets the no-ads flag in saved data directly and saves at once, then updates the
                // UI through NoADSActive.
                PlayerInfo.Instance.myData.isRemoveAds = true;
                PlayerInfo.Instance.SaveData();
                UIManager.Instance.NoADSActive();
                product = null;
            }

            // Each turret unlock that has a receipt is granted, then TurretBuyUpgradeCheck updates
            // the turret shop. Turrets already owned are not filtered out here, so BuyTurret is
            // called for them again on every check.
            product = m_StoreController.products.WithID(inapp_get_guided_single);
            if (product != null && product.hasReceipt == true)
            {
                PlayerInfo.Instance.BuyTurret(ETURRET.GUIDED_SINGLE);
                UIManager.Instance.TurretBuyUpgradeCheck();
            }
            product = m_StoreController.products.WithID(inapp_get_guided_multi);
            if (product != null && product.hasReceipt == true)
            {
                PlayerInfo.Instance.BuyTurret(ETURRET.GUIDED_MULTIPLE);
                UIManager.Instance.TurretBuyUpgradeCheck();
            }
            product = m_StoreController.products.WithID(inapp_get_slow);
            if (product != null && product.hasReceipt == true)
            {
                PlayerInfo.Instance.BuyTurret(ETURRET.ICEROAD);
                UIManager.Instance.TurretBuyUpgradeCheck();
            }
            product = m_StoreController.products.WithID(inapp_get_drill);
            if (product != null && product.hasReceipt == true)
            {
                PlayerInfo.Instance.BuyTurret(ETURRET.DRILL);
                UIManager.Instance.TurretBuyUpgradeCheck();
            }
            product = m_StoreController.products.WithID(inapp_get_flytrap);
            if (product != null && product.hasReceipt == true)
            {
                PlayerInfo.Instance.BuyTurret(ETURRET.FLYTRAP);
                UIManager.Instance.TurretBuyUpgradeCheck();
            }
            product = m_StoreController.products.WithID(inapp_get_airexplosion);
            if (product != null && product.hasReceipt == true)
            {
                PlayerInfo.Instance.BuyTurret(ETURRET.AIREXPLOSION);
                UIManager.Instance.TurretBuyUpgradeCheck();
            }
            product = m_StoreController.products.WithID(inapp_get_airdot);
            if (product != null && product.hasReceipt == true)
            {
                PlayerInfo.Instance.BuyTurret(ETURRET.AIRDOT);
                UIManager.Instance.TurretBuyUpgradeCheck();
            }
            product = m_StoreController.products.WithID(inapp_get_crowdcontrol);
            if (product != null && product.hasReceipt == true)
            {
                PlayerInfo.Instance.BuyTurret(ETURRET.CROWDCONTROL);
                UIManager.Instance.TurretBuyUpgradeCheck();
            }
            product = m_StoreController.products.WithID(inapp_get_gravity);
            if (product != null && product.hasReceipt == true)
            {
                PlayerInfo.Instance.BuyTurret(ETURRET.GRAVITY);
                UIManager.Instance.TurretBuyUpgradeCheck();
            }
            product = m_StoreController.products.WithID(inapp_get_ghost);
            if (product != null && product.hasReceipt == true)
            {
                PlayerInfo.Instance.BuyTurret(ETURRET.PASS);
                UIManager.Instance.TurretBuyUpgradeCheck();
            }
            product = m_StoreController.products.WithID(inapp_get_smite);
            if (product != null && product.hasReceipt == true)
            {
                PlayerInfo.Instance.BuyTurret(ETURRET.SMITE);
                UIManager.Instance.TurretBuyUpgradeCheck();
            }
            product = m_StoreController.products.WithID(inapp_get_airbomb);
            if (product != null && product.hasReceipt == true)
            {
                PlayerInfo.Instance.BuyTurret(ETURRET.AIRBOMB);
                UIManager.Instance.TurretBuyUpgradeCheck();
            }
            product = m_StoreController.products.WithID(inapp_get_mine);
            if (product != null && product.hasReceipt == true)
            {
                PlayerInfo.Instance.BuyTurret(ETURRET.MINE);
                UIManager.Instance.TurretBuyUpgradeCheck();
            }
            product = m_StoreController.products.WithID(inapp_get_flamethrower);
            if (product != null && product.hasReceipt == true)
            {
                PlayerInfo.Instance.BuyTurret(ETURRET.FLAMETHROWER);
                UIManager.Instance.TurretBuyUpgradeCheck();
            }
            product = m_StoreController.products.WithID(inapp_get_podlaser);
            if (product != null && product.hasReceipt == true)
            {
                PlayerInfo.Instance.BuyTurret(ETURRET.ROTATELASER);
                UIManager.Instance.TurretBuyUpgradeCheck();
            }

            // The in-app UI is refreshed once after all products are checked, not once per
            // product.
            UIManager.Instance.InAppHelperRefresh();

            blResult = true;
        }

        return blResult;
    }

    /// <summary>
    /// Waits one second of scaled game time, so the wait pauses while Time.timeScale is zero. Then
    /// it lifts the loading block.
    /// </summary>
    IEnumerator RestoreCheckDirection()
    {
        yield return new WaitForSeconds(1f);

        if (loadingBlockOff != null)
        {
            loadingBlockOff();
        }
    }

    /// <summary>
    /// Store callback for successful initialization. Storing both references is what makes
    /// IsInitialized true and enables buying and restoring.
    /// </summary>
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        m_StoreController = controller;
        m_StoreExtensionProvider = extensions;
    }

    /// <summary>
    /// Lifts the loading block and logs the reason. The references stay null, so later buy calls
    /// fail their IsInitialized check until InitializePurchasing runs again and succeeds.
    /// </summary>
    public void OnInitializeFailed(InitializationFailureReason error)
    {
        if(loadingBlockOff != null)
        {
            loadingBlockOff();
        }
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
    }

    /// <summary>
    /// Called by the store for each completed transaction, including restored ones and ones the
    /// player did not start in this session. It starts receipt verification in a coroutine and
    /// returns Complete at once. The store therefore finishes the transaction, consuming
    /// Consumables, before the server has answered.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        StartCoroutine(PostReceipt(args));

        return PurchaseProcessingResult.Complete;
    }

    /// <summary>
    /// Store callback for a cancelled or failed purchase. It only logs and lifts the loading block,
    /// and nothing is granted.
    /// </summary>
    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        Debug.Log("OnPurchaseFailed");
        if(loadingBlockOff != null)
        {
            loadingBlockOff();
        }
    }

    /// <summary>
    /// Clears the static store references on quit, so a new run starts from an uninitialized store
    /// and Start calls InitializePurchasing.
    /// </summary>
    void OnApplicationQuit()
    {
        m_StoreController = null;
        m_StoreExtensionProvider = null;
    }

    #region Adbrix Event

    /// <summary>
    /// Reports a purchase to the Adbrix SDK with the fixed currency code "KRW". Callers pass a
    /// display name, a numeric price and a category of "Consume" or "UnConsume".
    /// </summary>
    private void SendToAdbrix(string orderID, string productID, string productName, double price, string category)
    {
        Adbrix.Purchase(orderID, productID, productName, price, "KRW", category);
    }

    #endregion

    /// <summary>
    /// Fetches a payload string from the receipt server, then starts the actual store purchase. On
    /// success the response text goes in as the developer payload. If the request failed, the
    /// purchase starts without a payload, so an unreachable server does not stop the purchase.
    /// isPayload records which of the two cases happened.
    /// </summary>
    IEnumerator GetPayload(Product product)
    {
        Debug.Log("영수증 서버 연결 중");
        WWW www = new WWW(receiptServerUrl + "/payload");
        // Yielding the legacy WWW object suspends the coroutine until the GET request finishes.
        yield return www;

        if (www.error == null)
        {
            isPayload = true;
            m_StoreController.InitiatePurchase(product, www.text);
            Debug.Log("영수증 서버 연결 완료");
        }
        else
        {
            isPayload = false;
            m_StoreController.InitiatePurchase(product);
            Debug.Log("영수증 서버 연결 안됨 / 일반 결제 진행");
        }
        // Disposed only after the purchase has been initiated. The purchase outcome arrives later
        // through ProcessPurchase or OnPurchaseFailed, not here.
        www.Dispose();
    }

    /// <summary>
    /// Shared state for the purchase in flight. isBuy says the player started it through
    /// BuyProductID, isPayload whether a server payload was attached, and isPercentValid whether
    /// the server confirmed the receipt. As single fields, they describe one transaction at a time.
    /// </summary>
    bool isBuy = false;
    bool isPayload = false;
    bool isPercentValid = false;

    /// <summary>
    /// Posts the raw Unity IAP receipt JSON, in form field RECEIPT, to the verification endpoint
    /// and polls it each frame with a 10-second limit. The reply text picks the outcome. "false"
    /// withholds the grant and shows the unverified-order popup. "true" grants with isPercentValid
    /// set. Any other text grants with isPercentValid left false.
    /// </summary>
    IEnumerator PostReceipt(PurchaseEventArgs args)
    {
        // Reset first, so a verification left over from an earlier purchase cannot mark this one
        // as valid.
        isPercentValid = false;
        string jsonData = args.purchasedProduct.receipt;
        string url = receiptServerUrl + "/v/unityIAP";
        WWWForm data = new WWWForm();
        data.AddField("RECEIPT", jsonData);
        WWW www = new WWW(url, data);

        // timer accumulates Time.deltaTime, so the limit is counted in scaled game time. At 60
        // frames per second it trips after roughly 600 frames.
        float timer = 0;
        while(!www.isDone)
        {
            // On timeout the item is still granted, with isPercentValid false, so the tracking
            // below skips TrackRichEvent. The coroutine then waits one frame, refreshes the UI and
            // disposes the request.
            if (timer > 10f)
            {
                inappResult(args);
                yield return null;
                UIManager.Instance.InAppHelperRefresh();
                www.Dispose();
                yield break;
            }
            timer += Time.deltaTime;
            
            yield return null;
        }

        yield return www;

        // The comparison is exact and case-sensitive, so only the bare strings "false" and "true"
        // are recognised. Whitespace or a JSON body falls through to the plain grant.
        if (www.text.Equals("false"))
        {
            Debug.Log("영수증 비일치");
            www.Dispose();
            if (loadingBlockOff != null)
            {
                loadingBlockOff();
            }
            // isBuy is cleared here because inappResult, which normally resets it, does not run on
            // this path.
            isBuy = false;
            UIManager.Instance.InAppUnverifiedOrderOn();
            yield break;
        }
        else if (www.text.Equals("true"))
        {
            Debug.Log("영수증 일치");
            isPercentValid = true;
        }

        // Reached on "true" and on any unrecognised reply. One frame after the grant, the UI is
        // refreshed again before the request is disposed.
        inappResult(args);
        yield return null;
        UIManager.Instance.InAppHelperRefresh();
        www.Dispose();
    }

    /// <summary>
    /// Grants the purchased product. It compares the product's store id ordinally against each
    /// inspector id in turn and runs the first matching branch. Each branch applies the reward and
    /// plays the purchase sound, and sends tracking events only when isBuy is set. An id that
    /// matches nothing logs a failure but still reaches the shared tail, which clears isBuy, lifts
    /// the loading block and refreshes the UI.
    /// </summary>
    void inappResult(PurchaseEventArgs args)
    {
        // Both constants are 5. Upgrades call LevelUp five times, and bundles add 5 to the level
        // of each turret already owned.
        const int OBJ_UPGRADE_MULTI = 5;
        const int PACK_UPGRADE_MULTI = 5;

        // An ordinal string comparison is exact and culture-independent, so ids that differ only
        // in letter case do not match.
        if (string.Equals(args.purchasedProduct.definition.id, inapp_coinx2, System.StringComparison.Ordinal))
        {
            // Same grant calls as the coin-doubler check in RestoreCheck, plus the purchase sound.
            PlayerInfo.Instance.BuyCoin2Multi();
            UIManager.Instance.InAppBuyCoinSuccess();
            AudioManager.Instance.PlaySFX("ui_inapp_buy");
            Debug.Log(string.Concat(args.purchasedProduct.definition.id, " Buy Success"));

            // Tracking block, repeated in every branch. It sends the tracker event, then
            // SendToAdbrix with a display name, numeric price and category, then TrackRichEvent
            // only when the server returned "true". Restored or replayed transactions arrive with
            // isBuy false and skip all of it.
            if(isBuy == true)
            {
                if (percentTracker != null)
                    percentTracker.triggerInAppPurchase(args.purchasedProduct.definition.id);

                // The numeric price for SendToAdbrix and the price string for TrackRichEvent are
                // paired by hand in each branch. The pairs are 1100 with "0.99", 2200 with "1.99",
                // 3300 with "2.99", 5500 with "4.99" and 7700 with "6.99", so change both
                // together.
                SendToAdbrix(args.purchasedProduct.definition.id, inapp_coinx2, "Double Coin Forever", 3300, "UnConsume");
                if (isPercentValid == true)
                    Startup.Instance.TrackRichEvent(args.purchasedProduct.definition.id, "2.99", "UnConsume");
            }
        }
        else if (string.Equals(args.purchasedProduct.definition.id, inapp_no_ads, System.StringComparison.Ordinal))
        {
            // The no-ads flag is saved before NoADSActive updates the UI, the same order
            // RestoreCheck uses.
            PlayerInfo.Instance.myData.isRemoveAds = true;
            PlayerInfo.Instance.SaveData();
            UIManager.Instance.NoADSActive();
            AudioManager.Instance.PlaySFX("ui_inapp_buy");
            Debug.Log(string.Concat(args.purchasedProduct.definition.id, " Buy Success"));

            if (isBuy == true)
            {
                if (percentTracker != null)
                    percentTracker.triggerInAppPurchase(args.purchasedProduct.definition.id);

                SendToAdbrix(args.purchasedProduct.definition.id, inapp_no_ads, "No ADS", 1100, "UnConsume");
                if (isPercentValid == true)
                    Startup.Instance.TrackRichEvent(args.purchasedProduct.definition.id, "0.99", "UnConsume");
            }
        }

        else if (string.Equals(args.purchasedProduct.definition.id, inapp_get_guided_single, System.StringComparison.Ordinal))
        {
            // Turret unlocks call BuyTurret, then TurretBuyUpgradeCheck and InAppHelperRefresh so
            // the shop buttons update. SendToAdbrix gets the category "UnConsume", while
            // TrackRichEvent gets "TurretBuy".
            PlayerInfo.Instance.BuyTurret(ETURRET.GUIDED_SINGLE);
            UIManager.Instance.TurretBuyUpgradeCheck();
            UIManager.Instance.InAppHelperRefresh();
            AudioManager.Instance.PlaySFX("ui_inapp_buy");
            Debug.Log(string.Concat(args.purchasedProduct.definition.id, " Buy Success"));

            if (isBuy == true)
            {
                if (percentTracker != null)
                    percentTracker.triggerInAppPurchase(args.purchasedProduct.definition.id);

                SendToAdbrix(args.purchasedProduct.definition.id, inapp_get_guided_single, "Buy Missile", 1100, "UnConsume");
                if (isPercentValid == true)
                    Startup.Instance.TrackRichEvent(args.purchasedProduct.definition.id, "0.99", "TurretBuy");
            }
        }
        else if (string.Equals(args.purchasedProduct.definition.id, inapp_get_guided_multi, System.StringComparison.Ordinal))
        {
            PlayerInfo.Instance.BuyTurret(ETURRET.GUIDED_MULTIPLE);
            UIManager.Instance.TurretBuyUpgradeCheck();
            UIManager.Instance.InAppHelperRefresh();
            AudioManager.Instance.PlaySFX("ui_inapp_buy");
            Debug.Log(string.Concat(args.purchasedProduct.definition.id, " Buy Success"));

            if (isBuy == true)
            {
                if (percentTracker != null)
                    percentTracker.triggerInAppPurchase(args.purchasedProduct.definition.id);

                SendToAdbrix(args.purchasedProduct.definition.id, inapp_get_guided_multi, "Buy Multi Missile", 1100, "UnConsume");
                if (isPercentValid == true)
                    Startup.Instance.TrackRichEvent(args.purchasedProduct.definition.id, "0.99", "TurretBuy");
            }
        }
        else if (string.Equals(args.purchasedProduct.definition.id, inapp_get_slow, System.StringComparison.Ordinal))
        {
            // ICEROAD is the turret behind the slow product id, matching BuyGetTurret and
            // RestoreCheck.
            PlayerInfo.Instance.BuyTurret(ETURRET.ICEROAD);
            UIManager.Instance.TurretBuyUpgradeCheck();
            UIManager.Instance.InAppHelperRefresh();
            AudioManager.Instance.PlaySFX("ui_inapp_buy");
            Debug.Log(string.Concat(args.purchasedProduct.definition.id, " Buy Success"));

            if (isBuy == true)
            {
                if (percentTracker != null)
                    percentTracker.triggerInAppPurchase(args.purchasedProduct.definition.id);

                SendToAdbrix(args.purchasedProduct.definition.id, inapp_get_slow, "Buy Slow", 1100, "UnConsume");
                if (isPercentValid == true)
                    Startup.Instance.TrackRichEvent(args.purchasedProduct.definition.id, "0.99", "TurretBuy");
            }
        }
        else if (string.Equals(args.purchasedProduct.definition.id, inapp_get_drill, System.StringComparison.Ordinal))
        {
            PlayerInfo.Instance.BuyTurret(ETURRET.DRILL);
            UIManager.Instance.TurretBuyUpgradeCheck();
            UIManager.Instance.InAppHelperRefresh();
            AudioManager.Instance.PlaySFX("ui_inapp_buy");
            Debug.Log(string.Concat(args.purchasedProduct.definition.id, " Buy Success"));

            if (isBuy == true)
            {
                if (percentTracker != null)
                    percentTracker.triggerInAppPurchase(args.purchasedProduct.definition.id);

                SendToAdbrix(args.purchasedProduct.definition.id, inapp_get_drill, "Buy Drill", 1100, "UnConsume");
                if (isPercentValid == true)
                    Startup.Instance.TrackRichEvent(args.purchasedProduct.definition.id, "0.99", "TurretBuy");
            }
        }
        else if (string.Equals(args.purchasedProduct.definition.id, inapp_get_flytrap, System.StringComparison.Ordinal))
        {
            // The display names passed to SendToAdbrix differ from the field names, for example
            // "Buy Venus" for the flytrap product.
            PlayerInfo.Instance.BuyTurret(ETURRET.FLYTRAP);
            UIManager.Instance.TurretBuyUpgradeCheck();
            UIManager.Instance.InAppHelperRefresh();
            AudioManager.Instance.PlaySFX("ui_inapp_buy");
            Debug.Log(string.Concat(args.purchasedProduct.definition.id, " Buy Success"));

            if (isBuy == true)
            {
                if (percentTracker != null)
                    percentTracker.triggerInAppPurchase(args.purchasedProduct.definition.id);

                SendToAdbrix(args.purchasedProduct.definition.id, inapp_get_flytrap, "Buy Venus", 1100, "UnConsume");
                if (isPercentValid == true)
                    Startup.Instance.TrackRichEvent(args.purchasedProduct.definition.id, "0.99", "TurretBuy");
            }
        }
        else if (string.Equals(args.purchasedProduct.definition.id, inapp_get_airexplosion, System.StringComparison.Ordinal))
        {
            PlayerInfo.Instance.BuyTurret(ETURRET.AIREXPLOSION);
            UIManager.Instance.TurretBuyUpgradeCheck();
            UIManager.Instance.InAppHelperRefresh();
            AudioManager.Instance.PlaySFX("ui_inapp_buy");
            Debug.Log(string.Concat(args.purchasedProduct.definition.id, " Buy Success"));

            if (isBuy == true)
            {
                if (percentTracker != null)
                    percentTracker.triggerInAppPurchase(args.purchasedProduct.definition.id);

                SendToAdbrix(args.purchasedProduct.definition.id, inapp_get_airexplosion, "Buy Explosion", 1100, "UnConsume");
                if (isPercentValid == true)
                    Startup.Instance.TrackRichEvent(args.purchasedProduct.definition.id, "0.99", "TurretBuy");
            }
        }
        else if (string.Equals(args.purchasedProduct.definition.id, inapp_get_airdot, System.StringComparison.Ordinal))
        {
            PlayerInfo.Instance.BuyTurret(ETURRET.AIRDOT);
            UIManager.Instance.TurretBuyUpgradeCheck();
            UIManager.Instance.InAppHelperRefresh();
            AudioManager.Instance.PlaySFX("ui_inapp_buy");
            Debug.Log(string.Concat(args.purchasedProduct.definition.id, " Buy Success"));

            if (isBuy == true)
            {
                if (percentTracker != null)
                    percentTracker.triggerInAppPurchase(args.purchasedProduct.definition.id);

                SendToAdbrix(args.purchasedProduct.definition.id, inapp_get_airdot, "Buy Damaging", 1100, "UnConsume");
                if (isPercentValid == true)
                    Startup.Instance.TrackRichEvent(args.purchasedProduct.definition.id, "0.99", "TurretBuy");
            }
        }
        else if (string.Equals(args.purchasedProduct.definition.id, inapp_get_crowdcontrol, System.StringComparison.Ordinal))
        {
            // CROWDCONTROL is reported under the display name "Buy EMP".
            PlayerInfo.Instance.BuyTurret(ETURRET.CROWDCONTROL);
            UIManager.Instance.TurretBuyUpgradeCheck();
            UIManager.Instance.InAppHelperRefresh();
            AudioManager.Instance.PlaySFX("ui_inapp_buy");
            Debug.Log(string.Concat(args.purchasedProduct.definition.id, " Buy Success"));

            if (isBuy == true)
            {
                if (percentTracker != null)
                    percentTracker.triggerInAppPurchase(args.purchasedProduct.definition.id);

                SendToAdbrix(args.purchasedProduct.definition.id, inapp_get_crowdcontrol, "Buy EMP", 1100, "UnConsume");
                if (isPercentValid == true)
                    Startup.Instance.TrackRichEvent(args.purchasedProduct.definition.id, "0.99", "TurretBuy");
            }
        }
        else if (string.Equals(args.purchasedProduct.definition.id, inapp_get_gravity, System.StringComparison.Ordinal))
        {
            PlayerInfo.Instance.BuyTurret(ETURRET.GRAVITY);
            UIManager.Instance.TurretBuyUpgradeCheck();
            UIManager.Instance.InAppHelperRefresh();
            AudioManager.Instance.PlaySFX("ui_inapp_buy");
            Debug.Log(string.Concat(args.purchasedProduct.definition.id, " Buy Success"));

            if (isBuy == true)
            {
                if (percentTracker != null)
                    percentTracker.triggerInAppPurchase(args.purchasedProduct.definition.id);

                SendToAdbrix(args.purchasedProduct.definition.id, inapp_get_gravity, "Buy Gravity", 1100, "UnConsume");
                if (isPercentValid == true)
                    Startup.Instance.TrackRichEvent(args.purchasedProduct.definition.id, "0.99", "TurretBuy");
            }
        }

        else if (string.Equals(args.purchasedProduct.definition.id, inapp_get_ghost, System.StringComparison.Ordinal))
        {
            // PASS is the turret granted for the ghost product id. This unlock and the next two
            // use the 2200 / "1.99" price pair.
            PlayerInfo.Instance.BuyTurret(ETURRET.PASS);
            UIManager.Instance.TurretBuyUpgradeCheck();
            UIManager.Instance.InAppHelperRefresh();
            AudioManager.Instance.PlaySFX("ui_inapp_buy");
            Debug.Log(string.Concat(args.purchasedProduct.definition.id, " Buy Success"));

            if (isBuy == true)
            {
                if (percentTracker != null)
                    percentTracker.triggerInAppPurchase(args.purchasedProduct.definition.id);

                SendToAdbrix(args.purchasedProduct.definition.id, inapp_get_ghost, "Buy Ghostwave", 2200, "UnConsume");
                if (isPercentValid == true)
                    Startup.Instance.TrackRichEvent(args.purchasedProduct.definition.id, "1.99", "TurretBuy");
            }
        }
        else if (string.Equals(args.purchasedProduct.definition.id, inapp_get_smite, System.StringComparison.Ordinal))
        {
            PlayerInfo.Instance.BuyTurret(ETURRET.SMITE);
            UIManager.Instance.TurretBuyUpgradeCheck();
            UIManager.Instance.InAppHelperRefresh();
            AudioManager.Instance.PlaySFX("ui_inapp_buy");
            Debug.Log(string.Concat(args.purchasedProduct.definition.id, " Buy Success"));

            if (isBuy == true)
            {
                if (percentTracker != null)
                    percentTracker.triggerInAppPurchase(args.purchasedProduct.definition.id);

                SendToAdbrix(args.purchasedProduct.definition.id, inapp_get_smite, "Buy Energy Laser", 2200, "UnConsume");
                if (isPercentValid == true)
                    Startup.Instance.TrackRichEvent(args.purchasedProduct.definition.id, "1.99", "TurretBuy");
            }
        }
        else if (string.Equals(args.purchasedProduct.definition.id, inapp_get_airbomb, System.StringComparison.Ordinal))
        {
            PlayerInfo.Instance.BuyTurret(ETURRET.AIRBOMB);
            UIManager.Instance.TurretBuyUpgradeCheck();
            UIManager.Instance.InAppHelperRefresh();
            AudioManager.Instance.PlaySFX("ui_inapp_buy");
            Debug.Log(string.Concat(args.purchasedProduct.definition.id, " Buy Success"));

            if (isBuy == true)
            {
                if (percentTracker != null)
                    percentTracker.triggerInAppPurchase(args.purchasedProduct.definition.id);

                SendToAdbrix(args.purchasedProduct.definition.id, inapp_get_airbomb, "Buy Shockwave", 2200, "UnConsume");
                if (isPercentValid == true)
                    Startup.Instance.TrackRichEvent(args.purchasedProduct.definition.id, "1.99", "TurretBuy");
            }
        }
        else if (string.Equals(args.purchasedProduct.definition.id, inapp_get_mine, System.StringComparison.Ordinal))
        {
            // The mine, flamethrower and podlaser unlocks use the 3300 / "2.99" price pair.
            PlayerInfo.Instance.BuyTurret(ETURRET.MINE);
            UIManager.Instance.TurretBuyUpgradeCheck();
            UIManager.Instance.InAppHelperRefresh();
            AudioManager.Instance.PlaySFX("ui_inapp_buy");
            Debug.Log(string.Concat(args.purchasedProduct.definition.id, " Buy Success"));

            if (isBuy == true)
            {
                if (percentTracker != null)
                    percentTracker.triggerInAppPurchase(args.purchasedProduct.definition.id);

                SendToAdbrix(args.purchasedProduct.definition.id, inapp_get_mine, "Buy Mine", 3300, "UnConsume");
                if (isPercentValid == true)
                    Startup.Instance.TrackRichEvent(args.purchasedProduct.definition.id, "2.99", "TurretBuy");
            }
        }
        else if (string.Equals(args.purchasedProduct.definition.id, inapp_get_flamethrower, System.StringComparison.Ordinal))
        {
            PlayerInfo.Instance.BuyTurret(ETURRET.FLAMETHROWER);
            UIManager.Instance.TurretBuyUpgradeCheck();
            UIManager.Instance.InAppHelperRefresh();
            AudioManager.Instance.PlaySFX("ui_inapp_buy");
            Debug.Log(string.Concat(args.purchasedProduct.definition.id, " Buy Success"));

            if (isBuy == true)
            {
                if (percentTracker != null)
                    percentTracker.triggerInAppPurchase(args.purchasedProduct.definition.id);

                SendToAdbrix(args.purchasedProduct.definition.id, inapp_get_flamethrower, "Buy FlameThrower", 3300, "UnConsume");
                if (isPercentValid == true)
                    Startup.Instance.TrackRichEvent(args.purchasedProduct.definition.id, "2.99", "TurretBuy");
            }
        }
        else if (string.Equals(args.purchasedProduct.definition.id, inapp_get_podlaser, System.StringComparison.Ordinal))
        {
            // ROTATELASER is the turret granted for the podlaser product id.
            PlayerInfo.Instance.BuyTurret(ETURRET.ROTATELASER);
            UIManager.Instance.TurretBuyUpgradeCheck();
            UIManager.Instance.InAppHelperRefresh();
            AudioManager.Instance.PlaySFX("ui_inapp_buy");
            Debug.Log(string.Concat(args.purchasedProduct.definition.id, " Buy Success"));

            if (isBuy == true)
            {
                if (percentTracker != null)
                    percentTracker.triggerInAppPurchase(args.purchasedProduct.definition.id);

                SendToAdbrix(args.purchasedProduct.definition.id, inapp_get_podlaser, "Buy PodLaser", 3300, "UnConsume");
                if (isPercentValid == true)
                    Startup.Instance.TrackRichEvent(args.purchasedProduct.definition.id, "2.99", "TurretBuy");
            }
        }

        else if (string.Equals(args.purchasedProduct.definition.id, inapp_upgrade_guided_single, System.StringComparison.Ordinal))
        {
            // Calls LevelUp five times (OBJ_UPGRADE_MULTI) for one purchase without checking
            // ownership first. This branch itself calls neither SaveData nor
            // TurretBuyUpgradeCheck; it only refreshes the in-app UI.
            for (int i = 0; i < OBJ_UPGRADE_MULTI; ++i)
            {
                PlayerInfo.Instance.LevelUp(ETURRET.GUIDED_SINGLE);
            }
            UIManager.Instance.InAppHelperRefresh();
            AudioManager.Instance.PlaySFX("ui_inapp_buy");
            Debug.Log(string.Concat(args.purchasedProduct.definition.id, " Buy Success"));

            if (isBuy == true)
            {
                if (percentTracker != null)
                    percentTracker.triggerInAppPurchase(args.purchasedProduct.definition.id);

                // Upgrades report the category "Consume" to SendToAdbrix and "TurretUpgrade" to
                // TrackRichEvent.
                SendToAdbrix(args.purchasedProduct.definition.id, inapp_upgrade_guided_single, "Upgrade Missile", 1100, "Consume");
                if (isPercentValid == true)
                    Startup.Instance.TrackRichEvent(args.purchasedProduct.definition.id, "0.99", "TurretUpgrade");
            }
        }
        else if (string.Equals(args.purchasedProduct.definition.id, inapp_upgrade_guided_multi, System.StringComparison.Ordinal))
        {
            for (int i = 0; i < OBJ_UPGRADE_MULTI; ++i)
            {
                PlayerInfo.Instance.LevelUp(ETURRET.GUIDED_MULTIPLE);
            }
            UIManager.Instance.InAppHelperRefresh();
            AudioManager.Instance.PlaySFX("ui_inapp_buy");
            Debug.Log(string.Concat(args.purchasedProduct.definition.id, " Buy Success"));

            if (isBuy == true)
            {
                if (percentTracker != null)
                    percentTracker.triggerInAppPurchase(args.purchasedProduct.definition.id);

                SendToAdbrix(args.purchasedProduct.definition.id, inapp_upgrade_guided_multi, "Upgrade Multi Missile", 1100, "Consume");
                if (isPercentValid == true)
                    Startup.Instance.TrackRichEvent(args.purchasedProduct.definition.id, "0.99", "TurretUpgrade");
            }
        }
        else if (string.Equals(args.purchasedProduct.definition.id, inapp_upgrade_slow, System.StringComparison.Ordinal))
        {
            for (int i = 0; i < OBJ_UPGRADE_MULTI; ++i)
            {
                // As with the unlocks, ICEROAD stands for the slow product.
                PlayerInfo.Instance.LevelUp(ETURRET.ICEROAD);
            }
            UIManager.Instance.InAppHelperRefresh();
            AudioManager.Instance.PlaySFX("ui_inapp_buy");
            Debug.Log(string.Concat(args.purchasedProduct.definition.id, " Buy Success"));

            if (isBuy == true)
            {
                if (percentTracker != null)
                    percentTracker.triggerInAppPurchase(args.purchasedProduct.definition.id);

                SendToAdbrix(args.purchasedProduct.definition.id, inapp_upgrade_slow, "Upgrade Slow", 1100, "Consume");
                if (isPercentValid == true)
                    Startup.Instance.TrackRichEvent(args.purchasedProduct.definition.id, "0.99", "TurretUpgrade");
            }
        }
        else if (string.Equals(args.purchasedProduct.definition.id, inapp_upgrade_drill, System.StringComparison.Ordinal))
        {
            for (int i = 0; i < OBJ_UPGRADE_MULTI; ++i)
            {
                PlayerInfo.Instance.LevelUp(ETURRET.DRILL);
            }
            UIManager.Instance.InAppHelperRefresh();
            AudioManager.Instance.PlaySFX("ui_inapp_buy");
            Debug.Log(string.Concat(args.purchasedProduct.definition.id, " Buy Success"));

            if (isBuy == true)
            {
                if (percentTracker != null)
                    percentTracker.triggerInAppPurchase(args.purchasedProduct.definition.id);

                SendToAdbrix(args.purchasedProduct.definition.id, inapp_upgrade_drill, "Upgrade Drill", 1100, "Consume");
                if (isPercentValid == true)
                    Startup.Instance.TrackRichEvent(args.purchasedProduct.definition.id, "0.99", "TurretUpgrade");
            }
        }
        else if (string.Equals(args.purchasedProduct.definition.id, inapp_upgrade_flytrap, System.StringComparison.Ordinal))
        {
            for (int i = 0; i < OBJ_UPGRADE_MULTI; ++i)
            {
                PlayerInfo.Instance.LevelUp(ETURRET.FLYTRAP);
            }
            UIManager.Instance.InAppHelperRefresh();
            AudioManager.Instance.PlaySFX("ui_inapp_buy");
            Debug.Log(string.Concat(args.purchasedProduct.definition.id, " Buy Success"));

            if (isBuy == true)
            {
                if (percentTracker != null)
                    percentTracker.triggerInAppPurchase(args.purchasedProduct.definition.id);

                SendToAdbrix(args.purchasedProduct.definition.id, inapp_upgrade_flytrap, "Upgrade Venus", 1100, "Consume");
                if (isPercentValid == true)
                    Startup.Instance.TrackRichEvent(args.purchasedProduct.definition.id, "0.99", "TurretUpgrade");
            }
        }
        else if (string.Equals(args.purchasedProduct.definition.id, inapp_upgrade_airexplosion, System.StringComparison.Ordinal))
        {
            for (int i = 0; i < OBJ_UPGRADE_MULTI; ++i)
            {
                PlayerInfo.Instance.LevelUp(ETURRET.AIREXPLOSION);
            }
            UIManager.Instance.InAppHelperRefresh();
            AudioManager.Instance.PlaySFX("ui_inapp_buy");
            Debug.Log(string.Concat(args.purchasedProduct.definition.id, " Buy Success"));

            if (isBuy == true)
            {
                if (percentTracker != null)
                    percentTracker.triggerInAppPurchase(args.purchasedProduct.definition.id);

                SendToAdbrix(args.purchasedProduct.definition.id, inapp_upgrade_airexplosion, "Upgrade Explosion", 1100, "Consume");
                if (isPercentValid == true)
                    Startup.Instance.TrackRichEvent(args.purchasedProduct.definition.id, "0.99", "TurretUpgrade");
            }
        }
        else if (string.Equals(args.purchasedProduct.definition.id, inapp_upgrade_airdot, System.StringComparison.Ordinal))
        {
            for (int i = 0; i < OBJ_UPGRADE_MULTI; ++i)
            {
                PlayerInfo.Instance.LevelUp(ETURRET.AIRDOT);
            }
            UIManager.Instance.InAppHelperRefresh();
            AudioManager.Instance.PlaySFX("ui_inapp_buy");
            Debug.Log(string.Concat(args.purchasedProduct.definition.id, " Buy Success"));

            if (isBuy == true)
            {
                if (percentTracker != null)
                    percentTracker.triggerInAppPurchase(args.purchasedProduct.definition.id);

                SendToAdbrix(args.purchasedProduct.definition.id, inapp_upgrade_airdot, "Upgrade Damaging", 1100, "Consume");
                if (isPercentValid == true)
                    Startup.Instance.TrackRichEvent(args.purchasedProduct.definition.id, "0.99", "TurretUpgrade");
            }
        }
        else if (string.Equals(args.purchasedProduct.definition.id, inapp_upgrade_crowdcontrol, System.StringComparison.Ordinal))
        {
            for (int i = 0; i < OBJ_UPGRADE_MULTI; ++i)
            {
                PlayerInfo.Instance.LevelUp(ETURRET.CROWDCONTROL);
            }
            UIManager.Instance.InAppHelperRefresh();
            AudioManager.Instance.PlaySFX("ui_inapp_buy");
            Debug.Log(string.Concat(args.purchasedProduct.definition.id, " Buy Success"));

            if (isBuy == true)
            {
                if (percentTracker != null)
                    percentTracker.triggerInAppPurchase(args.purchasedProduct.definition.id);

                SendToAdbrix(args.purchasedProduct.definition.id, inapp_upgrade_crowdcontrol, "Upgrade EMP", 1100, "Consume");
                if (isPercentValid == true)
                    Startup.Instance.TrackRichEvent(args.purchasedProduct.definition.id, "0.99", "TurretUpgrade");
            }
        }
        else if (string.Equals(args.purchasedProduct.definition.id, inapp_upgrade_gravity, System.StringComparison.Ordinal))
        {
            for (int i = 0; i < OBJ_UPGRADE_MULTI; ++i)
            {
                PlayerInfo.Instance.LevelUp(ETURRET.GRAVITY);
            }
            UIManager.Instance.InAppHelperRefresh();
            AudioManager.Instance.PlaySFX("ui_inapp_buy");
            Debug.Log(string.Concat(args.purchasedProduct.definition.id, " Buy Success"));

            if (isBuy == true)
            {
                if (percentTracker != null)
                    percentTracker.triggerInAppPurchase(args.purchasedProduct.definition.id);

                SendToAdbrix(args.purchasedProduct.definition.id, inapp_upgrade_gravity, "Upgrade Gravity", 1100, "Consume");
                if (isPercentValid == true)
                    Startup.Instance.TrackRichEvent(args.purchasedProduct.definition.id, "0.99", "TurretUpgrade");
            }
        }

        else if (string.Equals(args.purchasedProduct.definition.id, inapp_upgrade_ghost, System.StringComparison.Ordinal))
        {
            // The ghost, smite and airbomb upgrades loop PACK_UPGRADE_MULTI instead of
            // OBJ_UPGRADE_MULTI. Both are 5, so the count is the same, but changing one constant
            // alone would split these three from the other upgrades.
            for (int i = 0; i < PACK_UPGRADE_MULTI; ++i)
            {
                PlayerInfo.Instance.LevelUp(ETURRET.PASS);
            }
            UIManager.Instance.InAppHelperRefresh();
            AudioManager.Instance.PlaySFX("ui_inapp_buy");
            Debug.Log(string.Concat(args.purchasedProduct.definition.id, " Buy Success"));

            if (isBuy == true)
            {
                if (percentTracker != null)
                    percentTracker.triggerInAppPurchase(args.purchasedProduct.definition.id);

                SendToAdbrix(args.purchasedProduct.definition.id, inapp_upgrade_ghost, "Upgrade Ghostwave", 2200, "Consume");
                if (isPercentValid == true)
                    Startup.Instance.TrackRichEvent(args.purchasedProduct.definition.id, "1.99", "TurretUpgrade");
            }
        }
        else if (string.Equals(args.purchasedProduct.definition.id, inapp_upgrade_smite, System.StringComparison.Ordinal))
        {
            for (int i = 0; i < PACK_UPGRADE_MULTI; ++i)
            {
                PlayerInfo.Instance.LevelUp(ETURRET.SMITE);
            }
            UIManager.Instance.InAppHelperRefresh();
            AudioManager.Instance.PlaySFX("ui_inapp_buy");
            Debug.Log(string.Concat(args.purchasedProduct.definition.id, " Buy Success"));

            if (isBuy == true)
            {
                if (percentTracker != null)
                    percentTracker.triggerInAppPurchase(args.purchasedProduct.definition.id);

                SendToAdbrix(args.purchasedProduct.definition.id, inapp_upgrade_smite, "Upgrade Energy Laser", 2200, "Consume");
                if (isPercentValid == true)
                    Startup.Instance.TrackRichEvent(args.purchasedProduct.definition.id, "1.99", "TurretUpgrade");
            }
        }
        else if (string.Equals(args.purchasedProduct.definition.id, inapp_upgrade_airbomb, System.StringComparison.Ordinal))
        {
            for (int i = 0; i < PACK_UPGRADE_MULTI; ++i)
            {
                PlayerInfo.Instance.LevelUp(ETURRET.AIRBOMB);
            }
            UIManager.Instance.InAppHelperRefresh();
            AudioManager.Instance.PlaySFX("ui_inapp_buy");
            Debug.Log(string.Concat(args.purchasedProduct.definition.id, " Buy Success"));

            if (isBuy == true)
            {
                if (percentTracker != null)
                    percentTracker.triggerInAppPurchase(args.purchasedProduct.definition.id);

                SendToAdbrix(args.purchasedProduct.definition.id, inapp_upgrade_airbomb, "Upgrade Shockwave", 2200, "Consume");
                if (isPercentValid == true)
                    Startup.Instance.TrackRichEvent(args.purchasedProduct.definition.id, "1.99", "TurretUpgrade");
            }
        }
        else if (string.Equals(args.purchasedProduct.definition.id, inapp_upgrade_mine, System.StringComparison.Ordinal))
        {
            // The mine, flamethrower and podlaser upgrades go back to OBJ_UPGRADE_MULTI and use
            // the 3300 / "2.99" price pair.
            for (int i = 0; i < OBJ_UPGRADE_MULTI; ++i)
            {
                PlayerInfo.Instance.LevelUp(ETURRET.MINE);
            }
            UIManager.Instance.InAppHelperRefresh();
            AudioManager.Instance.PlaySFX("ui_inapp_buy");
            Debug.Log(string.Concat(args.purchasedProduct.definition.id, " Buy Success"));

            if (isBuy == true)
            {
                if (percentTracker != null)
                    percentTracker.triggerInAppPurchase(args.purchasedProduct.definition.id);

                SendToAdbrix(args.purchasedProduct.definition.id, inapp_upgrade_mine, "Upgrade Mine", 3300, "Consume");
                if (isPercentValid == true)
                    Startup.Instance.TrackRichEvent(args.purchasedProduct.definition.id, "2.99", "TurretUpgrade");
            }
        }
        else if (string.Equals(args.purchasedProduct.definition.id, inapp_upgrade_flamethrower, System.StringComparison.Ordinal))
        {
            for (int i = 0; i < OBJ_UPGRADE_MULTI; ++i)
            {
                PlayerInfo.Instance.LevelUp(ETURRET.FLAMETHROWER);
            }
            UIManager.Instance.InAppHelperRefresh();
            AudioManager.Instance.PlaySFX("ui_inapp_buy");
            Debug.Log(string.Concat(args.purchasedProduct.definition.id, " Buy Success"));

            if (isBuy == true)
            {
                if (percentTracker != null)
                    percentTracker.triggerInAppPurchase(args.purchasedProduct.definition.id);

                SendToAdbrix(args.purchasedProduct.definition.id, inapp_upgrade_flamethrower, "Upgrade FlameThrower", 3300, "Consume");
                if (isPercentValid == true)
                    Startup.Instance.TrackRichEvent(args.purchasedProduct.definition.id, "2.99", "TurretUpgrade");
            }
        }
        else if (string.Equals(args.purchasedProduct.definition.id, inapp_upgrade_podlaser, System.StringComparison.Ordinal))
        {
            for (int i = 0; i < OBJ_UPGRADE_MULTI; ++i)
            {
                PlayerInfo.Instance.LevelUp(ETURRET.ROTATELASER);
            }
            UIManager.Instance.InAppHelperRefresh();
            AudioManager.Instance.PlaySFX("ui_inapp_buy");
            Debug.Log(string.Concat(args.purchasedProduct.definition.id, " Buy Success"));

            if (isBuy == true)
            {
                if (percentTracker != null)
                    percentTracker.triggerInAppPurchase(args.purchasedProduct.definition.id);

                SendToAdbrix(args.purchasedProduct.definition.id, inapp_upgrade_podlaser, "Upgrade PodLaser", 3300, "Consume");
                if (isPercentValid == true)
                    Startup.Instance.TrackRichEvent(args.purchasedProduct.definition.id, "2.99", "TurretUpgrade");
            }
        }

        else if (string.Equals(args.purchasedProduct.definition.id, inapp_package_level2, System.StringComparison.Ordinal))
        {
            // The level2 bundle edits nine turrets directly in myData instead of calling BuyTurret
            // or LevelUp. An owned turret gains PACK_UPGRADE_MULTI levels, while an unowned one is
            // only unlocked and keeps its stored level. For example, an owned guideSingle at level
            // 3 ends at level 8; if not owned, it becomes owned and stays at its stored level.
            if (PlayerInfo.Instance.myData.guideMultiple_IsHave == true)
                PlayerInfo.Instance.myData.guideMultiple_Level += PACK_UPGRADE_MULTI;
            else
                PlayerInfo.Instance.myData.guideMultiple_IsHave = true;

            if (PlayerInfo.Instance.myData.guideSingle_IsHave == true)
                PlayerInfo.Instance.myData.guideSingle_Level += PACK_UPGRADE_MULTI;
            else
                PlayerInfo.Instance.myData.guideSingle_IsHave = true;

            if (PlayerInfo.Instance.myData.iceSlow_IsHave == true)
                PlayerInfo.Instance.myData.iceSlow_Level += PACK_UPGRADE_MULTI;
            else
                PlayerInfo.Instance.myData.iceSlow_IsHave = true;

            if (PlayerInfo.Instance.myData.drill_IsHave == true)
                PlayerInfo.Instance.myData.drill_Level += PACK_UPGRADE_MULTI;
            else
                PlayerInfo.Instance.myData.drill_IsHave = true;

            if (PlayerInfo.Instance.myData.flyTrap_IsHave == true)
                PlayerInfo.Instance.myData.flyTrap_Level += PACK_UPGRADE_MULTI;
            else
                PlayerInfo.Instance.myData.flyTrap_IsHave = true;

            if (PlayerInfo.Instance.myData.airExplo_IsHave == true)
                PlayerInfo.Instance.myData.airExplo_Level += PACK_UPGRADE_MULTI;
            else
                PlayerInfo.Instance.myData.airExplo_IsHave = true;

            if (PlayerInfo.Instance.myData.airDot_IsHave == true)
                PlayerInfo.Instance.myData.airDot_Level += PACK_UPGRADE_MULTI;
            else
                PlayerInfo.Instance.myData.airDot_IsHave = true;

            if (PlayerInfo.Instance.myData.crowdControl_IsHave == true)
                PlayerInfo.Instance.myData.crowdControl_Level += PACK_UPGRADE_MULTI;
            else
                PlayerInfo.Instance.myData.crowdControl_IsHave = true;

            if (PlayerInfo.Instance.myData.gravity_IsHave == true)
                PlayerInfo.Instance.myData.gravity_Level += PACK_UPGRADE_MULTI;
            else
                PlayerInfo.Instance.myData.gravity_IsHave = true;

            // Saved once after all nine field changes. Unlike the single unlocks, this branch does
            // not call TurretBuyUpgradeCheck.
            PlayerInfo.Instance.SaveData();
            UIManager.Instance.InAppHelperRefresh();
            AudioManager.Instance.PlaySFX("ui_inapp_buy");
            Debug.Log(string.Concat(args.purchasedProduct.definition.id, " Buy Success"));

            if (isBuy == true)
            {
                if (percentTracker != null)
                    percentTracker.triggerInAppPurchase(args.purchasedProduct.definition.id);

                // Bundles report "Consume" to SendToAdbrix and "Package" to TrackRichEvent. This
                // one uses the 7700 / "6.99" price pair.
                SendToAdbrix(args.purchasedProduct.definition.id, inapp_package_level2, "Blue Pack", 7700, "Consume");
                if (isPercentValid == true)
                    Startup.Instance.TrackRichEvent(args.purchasedProduct.definition.id, "6.99", "Package");
            }
        }
        else if (string.Equals(args.purchasedProduct.definition.id, inapp_package_level3, System.StringComparison.Ordinal))
        {
            // The level3 bundle applies the same rule to pass, smite and airbomb: owned turrets
            // gain five levels and missing ones are unlocked.
            if (PlayerInfo.Instance.myData.pass_IsHave == true)
                PlayerInfo.Instance.myData.pass_Level += PACK_UPGRADE_MULTI;
            else
                PlayerInfo.Instance.myData.pass_IsHave = true;

            if (PlayerInfo.Instance.myData.smite_IsHave == true)
                PlayerInfo.Instance.myData.smite_Level += PACK_UPGRADE_MULTI;
            else
                PlayerInfo.Instance.myData.smite_IsHave = true;

            if (PlayerInfo.Instance.myData.airbomb_IsHave == true)
                PlayerInfo.Instance.myData.airbomb_Level += PACK_UPGRADE_MULTI;
            else
                PlayerInfo.Instance.myData.airbomb_IsHave = true;

            PlayerInfo.Instance.SaveData();
            UIManager.Instance.InAppHelperRefresh();
            AudioManager.Instance.PlaySFX("ui_inapp_buy");
            Debug.Log(string.Concat(args.purchasedProduct.definition.id, " Buy Success"));

            if (isBuy == true)
            {
                if (percentTracker != null)
                    percentTracker.triggerInAppPurchase(args.purchasedProduct.definition.id);

                SendToAdbrix(args.purchasedProduct.definition.id, inapp_package_level3, "Purple Pack", 5500, "Consume");
                if (isPercentValid == true)
                    Startup.Instance.TrackRichEvent(args.purchasedProduct.definition.id, "4.99", "Package");
            }
        }
        else if (string.Equals(args.purchasedProduct.definition.id, inapp_package_level2_5, System.StringComparison.Ordinal))
        {
            // The level2_5 bundle applies the same rule to mine, flame and rotateLaser.
            if (PlayerInfo.Instance.myData.mine_IsHave == true)
                PlayerInfo.Instance.myData.mine_Level += PACK_UPGRADE_MULTI;
            else
                PlayerInfo.Instance.myData.mine_IsHave = true;

            if (PlayerInfo.Instance.myData.flame_IsHave == true)
                PlayerInfo.Instance.myData.flame_Level += PACK_UPGRADE_MULTI;
            else
                PlayerInfo.Instance.myData.flame_IsHave = true;

            if (PlayerInfo.Instance.myData.rotateLaser_IsHave == true)
                PlayerInfo.Instance.myData.rotateLaser_Level += PACK_UPGRADE_MULTI;
            else
                PlayerInfo.Instance.myData.rotateLaser_IsHave = true;

            PlayerInfo.Instance.SaveData();
            UIManager.Instance.InAppHelperRefresh();
            AudioManager.Instance.PlaySFX("ui_inapp_buy");
            Debug.Log(string.Concat(args.purchasedProduct.definition.id, " Buy Success"));

            if (isBuy == true)
            {
                if (percentTracker != null)
                    percentTracker.triggerInAppPurchase(args.purchasedProduct.definition.id);

                SendToAdbrix(args.purchasedProduct.definition.id, inapp_package_level2_5, "Red Pack", 7700, "Consume");
                if (isPercentValid == true)
                    Startup.Instance.TrackRichEvent(args.purchasedProduct.definition.id, "6.99", "Package");
            }
        }

        else if (string.Equals(args.purchasedProduct.definition.id, inapp_package_red_hottime, System.StringComparison.Ordinal))
        {
            // The hot-time bundle repeats the level2_5 grant exactly. It then calls
            // BuyRedPackHotTime before SaveData and closes the hot-time popup, and it reports the
            // 5500 / "4.99" price pair instead of 7700 / "6.99".
            if (PlayerInfo.Instance.myData.mine_IsHave == true)
                PlayerInfo.Instance.myData.mine_Level += PACK_UPGRADE_MULTI;
            else
                PlayerInfo.Instance.myData.mine_IsHave = true;

            if (PlayerInfo.Instance.myData.flame_IsHave == true)
                PlayerInfo.Instance.myData.flame_Level += PACK_UPGRADE_MULTI;
            else
                PlayerInfo.Instance.myData.flame_IsHave = true;

            if (PlayerInfo.Instance.myData.rotateLaser_IsHave == true)
                PlayerInfo.Instance.myData.rotateLaser_Level += PACK_UPGRADE_MULTI;
            else
                PlayerInfo.Instance.myData.rotateLaser_IsHave = true;

            PlayerInfo.Instance.BuyRedPackHotTime();

            PlayerInfo.Instance.SaveData();
            UIManager.Instance.CloseHotTimeInappPopup();
            UIManager.Instance.InAppHelperRefresh();
            AudioManager.Instance.PlaySFX("ui_inapp_buy");
            Debug.Log(string.Concat(args.purchasedProduct.definition.id, " Buy Success"));

            if (isBuy == true)
            {
                if (percentTracker != null)
                    percentTracker.triggerInAppPurchase(args.purchasedProduct.definition.id);

                SendToAdbrix(args.purchasedProduct.definition.id, inapp_package_red_hottime, "Red Pack HotTime", 5500, "Consume");
                if (isPercentValid == true)
                    Startup.Instance.TrackRichEvent(args.purchasedProduct.definition.id, "4.99", "Package");
            }
        }

        else
        {
            // Nothing is granted for an unmatched id, but the tail below still runs.
            Debug.Log("PURCHASE FAILED");
        }

        // Cleared at the end of every call, so the next transaction is untracked unless
        // BuyProductID sets the flag again.
        isBuy = false;

        // This is the loading-block release for purchases whose receipt was accepted or not
        // answered in time.
        if (loadingBlockOff != null)
        {
            loadingBlockOff();
        }

        // A final refresh after every branch; many branches have already refreshed, so this call
        // repeats theirs.
        UIManager.Instance.InAppHelperRefresh();
    }
}
