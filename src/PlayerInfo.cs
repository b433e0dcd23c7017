/*
 * Keeps the player's purchases and turret state in a PlayerData object, read from playerData.json
 * under the persistent data path in Awake and written back by SaveData. Turret reads and changes
 * use reflection: the ETURRET value indexes turretDataNames, and that name plus _IsHave or _Level
 * picks the field.
 */
using System.IO;
using System.Reflection;
using UnityEngine;

/// <summary>
/// A key missing from the saved JSON leaves its field at false or 0, e.g. a file with only
/// isRemoveAds loads every turret as not owned at level 0.
/// </summary>
[System.Serializable]
public class PlayerData
{
    public bool isRemoveAds;
    public bool isCoin2Multi;
    public bool isBuyRedPackHotTime;

    public bool guideSingle_IsHave;
    public int guideSingle_Level;
    public bool guideMultiple_IsHave;
    public int guideMultiple_Level;
    public bool iceSlow_IsHave;
    public int iceSlow_Level;
    public bool drill_IsHave;
    public int drill_Level;
    public bool flyTrap_IsHave;
    public int flyTrap_Level;
    public bool airExplo_IsHave;
    public int airExplo_Level;
    public bool airDot_IsHave;
    public int airDot_Level;
    public bool crowdControl_IsHave;
    public int crowdControl_Level;
    public bool gravity_IsHave;
    public int gravity_Level;
    public bool pass_IsHave;
    public int pass_Level;
    public bool smite_IsHave;
    public int smite_Level;
    public bool airbomb_IsHave;
    public int airbomb_Level;
    public bool mine_IsHave;
    public int mine_Level;
    public bool flame_IsHave;
    public int flame_Level;
    public bool rotateLaser_IsHave;
    public int rotateLaser_Level;
}

public class PlayerInfo : MonoBehaviour
{
    // Each turret's name in PlayerData (<name>_IsHave, <name>_Level), in the order of ETURRET.
    private static readonly string[] turretDataNames =
    {
        "guideSingle", "guideMultiple", "iceSlow", "drill", "flyTrap", "airExplo", "airDot", "crowdControl",
        "gravity", "pass", "smite", "airbomb", "mine", "flame", "rotateLaser"
    };

    public static PlayerInfo Instance { get; private set; }

    public PlayerData myData;

    private string DataPath
    {
        get { return Path.Combine(Application.persistentDataPath, "playerData.json"); }
    }

    private void Awake()
    {
        Instance = this;
        // Without a saved file every flag starts false and every level at 0.
        myData = File.Exists(DataPath) ? JsonUtility.FromJson<PlayerData>(File.ReadAllText(DataPath)) : new PlayerData();
    }

    public void SaveData()
    {
        File.WriteAllText(DataPath, JsonUtility.ToJson(myData));
    }

    public bool IsHave(ETURRET turretType)
    {
        // A turretType past the 15 names throws IndexOutOfRangeException in TurretData.
        return (bool)TurretData(turretType, "_IsHave").GetValue(myData);
    }

    public int GetLevel(ETURRET turretType)
    {
        return (int)TurretData(turretType, "_Level").GetValue(myData);
    }

    public void BuyTurret(ETURRET turretType)
    {
        TurretData(turretType, "_IsHave").SetValue(myData, true);
        SaveData();
    }

    public void LevelUp(ETURRET turretType)
    {
        // Reads the level and stores one more, e.g. 2 becomes 3, then saves; no upper limit is
        // checked.
        TurretData(turretType, "_Level").SetValue(myData, GetLevel(turretType) + 1);
        SaveData();
    }

    public void BuyCoin2Multi()
    {
        myData.isCoin2Multi = true;
        SaveData();
    }

    public void BuyRedPackHotTime()
    {
        // No SaveData here: the flag stays in memory until another method saves, and that save
        // writes it with the rest.
        myData.isBuyRedPackHotTime = true;
    }

    private static FieldInfo TurretData(ETURRET turretType, string suffix)
    {
        // A name plus suffix that matches no public PlayerData field gives null, and the caller
        // then throws NullReferenceException.
        return typeof(PlayerData).GetField(turretDataNames[(int)turretType] + suffix);
    }
}
