/*
 * Presses each in-app purchase button in the loaded scene with purchases approved, then checks
 * player data flags, turret ownership and levels, and which buttons or popups remain. Restart
 * tests reload the scene, with or without the saved player file, to check persistence and that
 * restore paths grant non-consumables again.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class BuyTests : SceneTest
{
    /// <summary>
    /// Enum values in declaration order; the UI button and text arrays are indexed in this same
    /// order, and the pack checks imply 15 values.
    /// </summary>
    static readonly ETURRET[] turrets = (ETURRET[])Enum.GetValues(typeof(ETURRET));

    public BuyTests()
    {
        Load();
        StoreAccount.approvesPurchases = true;
    }

    static ETURRET[] Owned()
    {
        return turrets.Where(PlayerInfo.Instance.IsHave).ToArray();
    }

    [Fact]
    public void BuyCoinx2DoublesCoinsAndHidesItsButton()
    {
        Press(IapManager.Instance.BuyCoinx2);
        Assert.True(Data.isCoin2Multi);
        Assert.False(UIManager.Instance.coinx2BuyButton.activeSelf);
        Assert.Contains("[sound] ui_inapp_buy", log.ToString());
    }

    [Fact]
    public void BuyNoADSRemovesAdsAndHidesItsButton()
    {
        Press(IapManager.Instance.BuyNoADS);
        Assert.True(Data.isRemoveAds);
        Assert.False(UIManager.Instance.noAdsBuyButton.activeSelf);
    }

    [Fact]
    public void BuyGetTurretOwnsThatTurretAndSwapsItsButtons()
    {
        for (int i = 0; i < turrets.Length; ++i)
        {
            // Each buy adds one turret, so after step i the owned set is the first i+1 values.
            Press(() => IapManager.Instance.BuyGetTurret(turrets[i]));
            Assert.Equal(turrets.Take(i + 1), Owned());
            Assert.False(UIManager.Instance.turretBuyButtons[i].activeSelf);
            Assert.True(UIManager.Instance.turretUpgradeButtons[i].activeSelf);
        }
    }

    [Fact]
    public void BuyUpgradeTurretRaisesThatTurretFiveLevels()
    {
        for (int i = 0; i < turrets.Length; ++i)
        {
            // No unlock is bought, so upgrades also apply to unowned turrets; after step i turrets
            // 0..i are at level 5 and the rest stay 0.
            Press(() => IapManager.Instance.BuyUpgradeTurret(turrets[i]));
            Assert.Equal(turrets.Select((turret, j) => j <= i ? 5 : 0), turrets.Select(PlayerInfo.Instance.GetLevel));
            Assert.Equal("Lv.5", UIManager.Instance.turretLevelTexts[i].text);
        }
    }

    [Fact]
    public void PacksUnlockTheirTurretsAndRaiseOwnedOnesFiveLevels()
    {
        // DRILL is owned in-game first; the Level2 pack then raises it to 5 and owns the first 9
        // turrets, leaving the new ones at level 0.
        PlayerInfo.Instance.BuyTurret(ETURRET.DRILL);
        Press(IapManager.Instance.BuyPackageLevel2);
        Assert.Equal(turrets.Take(9), Owned());
        Assert.Equal(turrets.Select(turret => turret == ETURRET.DRILL ? 5 : 0), turrets.Select(PlayerInfo.Instance.GetLevel));

        Press(IapManager.Instance.BuyPackageLevel3);
        Assert.Equal(turrets.Take(12), Owned());

        // The first press unlocks turrets 12 to 14; the second raises those three to 5, while
        // SMITE, owned from an earlier pack, stays at 0.
        Press(IapManager.Instance.BuyPackageLevel2_5);
        Assert.Equal(turrets, Owned());
        Press(IapManager.Instance.BuyPackageLevel2_5);
        Assert.Equal(new[] { 5, 5, 5 }, turrets.Skip(12).Select(PlayerInfo.Instance.GetLevel));
        Assert.Equal(0, PlayerInfo.Instance.GetLevel(ETURRET.SMITE));
    }

    [Fact]
    public void HotTimeRedPackIsRecordedAndClosesItsPopup()
    {
        Press(IapManager.Instance.BuyPackageLevel2_5HotTime);
        Assert.Equal(turrets.Skip(12), Owned());
        Assert.True(Data.isBuyRedPackHotTime);
        Assert.False(UIManager.Instance.hotTimeInappPopup.activeSelf);
    }

    [Fact]
    public void WhatWasBoughtIsThereAfterARestart()
    {
        Press(IapManager.Instance.BuyCoinx2);
        Press(() => IapManager.Instance.BuyUpgradeTurret(ETURRET.MINE));
        // Quit and Load reuse the same save folder, so this checks what was written to disk.
        EngineLoop.Quit();

        Load();
        Assert.True(Data.isCoin2Multi);
        Assert.Equal(5, PlayerInfo.Instance.GetLevel(ETURRET.MINE));
        Assert.False(UIManager.Instance.coinx2BuyButton.activeSelf);
    }

    [Fact]
    public void RestorePurchasesIsNotSupportedHereAndDeliversAgainOnIPhone()
    {
        Press(IapManager.Instance.BuyNoADS);
        RestartWithoutSavedData();

        Press(IapManager.Instance.RestorePurchases);
        // LinuxPlayer is the default platform, and Dispose resets it after the iPhone switch
        // below.
        Assert.Contains("Not supported on this platform. Current = LinuxPlayer", log.ToString());
        Assert.False(Data.isRemoveAds);

        Application.platform = RuntimePlatform.IPhonePlayer;
        Press(IapManager.Instance.RestorePurchases);
        Assert.True(Data.isRemoveAds);
        Assert.Empty(Tracker.purchases);
        Assert.False(UIManager.Instance.loadingBlock.activeSelf);
    }

    [Fact]
    public void RestoreCheckGrantsTheOwnedNonConsumablesAgain()
    {
        Press(IapManager.Instance.BuyCoinx2);
        Press(() => IapManager.Instance.BuyGetTurret(ETURRET.GRAVITY));
        Press(() => IapManager.Instance.BuyUpgradeTurret(ETURRET.GRAVITY));
        RestartWithoutSavedData();

        // Restore grants the coinx2 and GRAVITY unlock again but not the upgrade, so GRAVITY is
        // owned at level 0; the loading block clears only once frames run.
        Assert.True(IapManager.Instance.RestoreCheck());
        Assert.True(Data.isCoin2Multi);
        Assert.Equal(new[] { ETURRET.GRAVITY }, Owned());
        Assert.Equal(0, PlayerInfo.Instance.GetLevel(ETURRET.GRAVITY));
        Assert.True(UIManager.Instance.loadingBlock.activeSelf);
        EngineLoop.RunUntilIdle(FrameTime);
        Assert.False(UIManager.Instance.loadingBlock.activeSelf);
    }
}
