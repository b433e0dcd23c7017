// The game's scene, built as Unity would load it, with its inspector values. The example and the tests load it.
using System;
using System.Reflection;
using Percent.Event;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Each Start runs on the first frame in the order its component was added here, so IapManager's
/// Start comes before UIManager's, and every Awake before any Start.
/// </summary>
public static class Scene
{
    // The receipt server stand-in, at its README address.
    public const string ReceiptServerUrl = "http://127.0.0.1:5080/v2/receipt/percent/android";

    public static void Load(string receiptServerUrl, bool setProductIds = true)
    {
        GameObject iapObject = new GameObject("IapManager");
        // Added first, so it is already on the object when IapManager's Awake runs inside the next
        // AddComponent.
        iapObject.AddComponent<PercentTracker>();
        IapManager iapManager = iapObject.AddComponent<IapManager>();
        // Set after IapManager's Awake has already run, so only its Start and later code see this
        // address.
        iapManager.receiptServerUrl = receiptServerUrl;
        foreach (FieldInfo field in typeof(IapManager).GetFields())
        {
            if (setProductIds && field.Name.StartsWith("inapp_"))
            {
                // A public field named inapp_x, for example, gets the product id "inapp_x".
                field.SetValue(iapManager, field.Name);
            }
        }

        new GameObject("PlayerInfo").AddComponent<PlayerInfo>();

        UIManager uiManager = new GameObject("UIManager").AddComponent<UIManager>();
        uiManager.loadingBlock = new GameObject("LoadingBlock");
        uiManager.loadingBlock.SetActive(false);
        uiManager.coinx2BuyButton = new GameObject("Coinx2BuyButton");
        uiManager.noAdsBuyButton = new GameObject("NoAdsBuyButton");
        uiManager.hotTimeInappPopup = new GameObject("HotTimeInappPopup");
        uiManager.unverifiedOrderPopup = new GameObject("UnverifiedOrderPopup");
        uiManager.unverifiedOrderPopup.SetActive(false);
        // Index i of each array is the turret (ETURRET)i, which holds only while ETURRET's values
        // run from 0 to count minus 1.
        int turretCount = Enum.GetValues(typeof(ETURRET)).Length;
        uiManager.turretBuyButtons = new GameObject[turretCount];
        uiManager.turretUpgradeButtons = new GameObject[turretCount];
        uiManager.turretLevelTexts = new Text[turretCount];
        for (int i = 0; i < turretCount; ++i)
        {
            uiManager.turretBuyButtons[i] = new GameObject((ETURRET)i + "BuyButton");
            uiManager.turretUpgradeButtons[i] = new GameObject((ETURRET)i + "UpgradeButton");
            uiManager.turretLevelTexts[i] = new GameObject((ETURRET)i + "Level").AddComponent<Text>();
        }

        GameObject audioObject = new GameObject("AudioManager");
        AudioManager audioManager = audioObject.AddComponent<AudioManager>();
        audioManager.sfxSource = audioObject.AddComponent<AudioSource>();
        // The one clip, so ui_inapp_buy is the only name PlaySFX can play.
        audioManager.sfxClips = new AudioClip[] { AudioClip.Create("ui_inapp_buy", 1, 1, 44100, false) };

        new GameObject("Startup").AddComponent<Startup>();
    }
}
