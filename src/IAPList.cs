using System.Collections.Generic;
using UnityEngine;

public class IAPList
{
    public const string NORMANDY_PID = "WB002";
    public const string OCTOBERWAR_PID = "WB007";

    public const string PREFIX_IAP = "com.valrilia.warsandbattles.";

    public const string NORMANDY_IAP = "Normandy";
    public const string OCTOBERWAR_IAP = "OctoberWar";

    public static Dictionary<string, string> BattleIdProductIdMap = new Dictionary<string, string>() 
    {
        { NORMANDY_PID, PREFIX_IAP + NORMANDY_PID },
        { OCTOBERWAR_PID, PREFIX_IAP + OCTOBERWAR_PID } 
    };

}
