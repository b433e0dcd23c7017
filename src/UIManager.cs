/*
 * Drives the shop's buttons, level texts and popups from PlayerInfo's data and from calls by other
 * scripts. Start, which runs after every Awake, gives IapManager callbacks that show and hide the
 * loading block, then InAppHelperRefresh sets every button and level text from PlayerData.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIManager : MonoBehaviour
{
    public static UIManager Instance { get; private set; }

    public GameObject loadingBlock;
    public GameObject coinx2BuyButton;
    public GameObject noAdsBuyButton;
    public GameObject hotTimeInappPopup;
    public GameObject unverifiedOrderPopup;

    /// <summary>
    /// TurretBuyUpgradeCheck walks turretBuyButtons.Length, so turretUpgradeButtons needs at least
    /// as many entries.
    /// </summary>
    [Header("turret, in the order of ETURRET")]
    public GameObject[] turretBuyButtons;
    public GameObject[] turretUpgradeButtons;
    public Text[] turretLevelTexts;

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        // IapManager.Instance is already set here, since every Awake runs before any Start.
        IapManager.Instance.loadingBlockOn = () => loadingBlock.SetActive(true);
        IapManager.Instance.loadingBlockOff = () => loadingBlock.SetActive(false);
        InAppHelperRefresh();
    }

    public void InAppBuyCoinSuccess()
    {
        coinx2BuyButton.SetActive(false);
    }

    public void NoADSActive()
    {
        noAdsBuyButton.SetActive(false);
    }

    public void TurretBuyUpgradeCheck()
    {
        for (int i = 0; i < turretBuyButtons.Length; ++i)
        {
            bool isHave = PlayerInfo.Instance.IsHave((ETURRET)i);
            turretBuyButtons[i].SetActive(!isHave);
            // Exactly one of the pair shows: an owned turret shows its upgrade button, one not
            // owned its buy button.
            turretUpgradeButtons[i].SetActive(isHave);
        }
    }

    public void InAppHelperRefresh()
    {
        coinx2BuyButton.SetActive(!PlayerInfo.Instance.myData.isCoin2Multi);
        noAdsBuyButton.SetActive(!PlayerInfo.Instance.myData.isRemoveAds);
        TurretBuyUpgradeCheck();
        for (int i = 0; i < turretLevelTexts.Length; ++i)
        {
            // A level of 3 shows as "Lv.3".
            turretLevelTexts[i].text = "Lv." + PlayerInfo.Instance.GetLevel((ETURRET)i);
        }
    }

    public void CloseHotTimeInappPopup()
    {
        hotTimeInappPopup.SetActive(false);
    }

    public void InAppUnverifiedOrderOn()
    {
        unverifiedOrderPopup.SetActive(true);
    }
}
