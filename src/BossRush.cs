/*
 * Serializable save record for one boss-rush run: mode, an ordered boss list with a cursor,
 * completion flags and a PlayerInfo snapshot. ToByteArray writes the whole object graph with
 * BinaryFormatter. Load reads bytes from ESAsync by key and deserializes them through
 * SaveDataBinder, which rejects any type outside a short allowlist. Because BinaryFormatter walks
 * fields, every nested class stored here must keep its [Serializable] attribute.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using NaughtyAttributes;
using UnityEngine;

[Serializable]
public class BossRush
{
    public string id;

    /// <summary>
    /// single/group
    /// </summary>
    public BossRushMode mode;
    
    /// <summary>
    /// 是否可以在开始前治疗
    /// </summary>
    public bool canHeal;


    /// <summary>
    /// 那个BOSS
    /// </summary>
    public List<BossRushBossInfo> bossList;

    /// <summary>
    /// 当前BOSS
    /// </summary>
    public int current;
    
    /// <summary>
    /// 完成了单种难度的挑战
    /// </summary>
    public bool completed;
    
    /// <summary>
    /// 全部完成了这个难度的挑战
    /// </summary>
    public bool finish;

    /// <summary>
    /// 是否可以恢复血量和运动
    /// </summary>
    public bool canRestore;

    /// <summary>
    /// 玩家信息
    /// </summary>
    public PlayerInfo playerInfo;

    /// <summary>
    /// Returns null instead of throwing when the cursor is out of range, e.g. -1 or current ==
    /// bossList.Count after the last boss; a null bossList still throws.
    /// </summary>
    public BossRushBossInfo CurrentInfo
    {
        get
        {
            if (current < 0 || current >= bossList.Count)
            {
                return null;
            }

            return bossList[current];
        }
    }
    
    
    
    public static BossRush Load(string key)
    {
        var bf = new BinaryFormatter();
        bf.Binder = new SaveDataBinder();
        // An empty array is the default, so a missing key yields a zero-length stream and Load
        // returns null.
        MemoryStream stream = new(ESAsync.Load(key, Array.Empty<byte>()));
        if (stream.Length > 0)
        {
            // The cast throws if the stored root object is not a BossRush.
            return (BossRush)bf.Deserialize(stream);
        }

        return null;
    }
    

    /// <summary>
    /// No binder is set on write; the allowlist only applies when types are resolved on read.
    /// </summary>
    public byte[] ToByteArray()
    {
        var bf = new BinaryFormatter();
        MemoryStream ms = new();
        bf.Serialize(ms, this);
        return ms.ToArray();
    }

    /// <summary>
    /// Resolves every type name found in the stream; an unresolvable or disallowed type throws
    /// SerializationException, which aborts the whole Deserialize.
    /// </summary>
    private sealed class SaveDataBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            // throwOnError false makes an unknown name come back as null, so it is rejected by the
            // same check.
            Type type = Type.GetType(typeName + ", " + assemblyName, false);
            if (type == null || !IsAllowed(type))
            {
                throw new SerializationException("Type not allowed in save data: " + typeName);
            }

            return type;
        }

        /// <summary>
        /// Arrays are judged by their element type. Generics must pass for every argument and then
        /// for the definition itself. For example, List&lt;BossRushBossInfo&gt; passes because its
        /// argument is in this assembly and List lives in System.Collections.Generic.
        /// </summary>
        private static bool IsAllowed(Type type)
        {
            if (type.IsArray)
            {
                return IsAllowed(type.GetElementType());
            }

            if (type.IsGenericType)
            {
                foreach (Type argument in type.GetGenericArguments())
                {
                    if (!IsAllowed(argument))
                    {
                        return false;
                    }
                }
            }

            // decimal and DateTime are not primitives in .NET, so they are listed explicitly.
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime))
            {
                return true;
            }

            // Any type from the assembly that defines BossRush is accepted.
            if (type.Assembly == typeof(BossRush).Assembly)
            {
                return true;
            }

            // Accepts only types in the same assembly as List<> whose namespace is exactly
            // System.Collections.Generic.
            return type.Assembly == typeof(List<>).Assembly && type.Namespace == "System.Collections.Generic";
        }
    }
}

/// <summary>
/// Player state stored with a run; all fields are plain values or a list, so they pass the binder's
/// allowlist.
/// </summary>
[Serializable]
public class PlayerInfo
{
    /// <summary>
    /// BossRush 的宝石
    /// </summary>
    public List<BossGems> gems;
    
    /// <summary>
    /// 开局拥有的宝石槽位
    /// </summary>
    public int gemSlots;
    
    /// <summary>
    /// 技能点
    /// </summary>
    public int skillPoint;
    

    /// <summary>
    /// 血量
    /// </summary>
    public int nHearts;

    /// <summary>
    /// 冲刺
    /// </summary>
    public bool haveDash;
    
    public bool haveLifeSteal;

    /// <summary>
    /// 角色永久性恢复药瓶
    /// </summary>
    public int characterHealingMaxLoads;
    
    /// <summary>
    /// 蹬墙跳
    /// </summary>
    public bool haveWallJump;
    
    /// <summary>
    /// 二段跳
    /// </summary>
    public bool haveDoubleJump;

    public bool gotHardAttack;

    /// <summary>
    /// 镰刀
    /// </summary>
    public bool haveScythe;
    
    public bool haveScytheProjectile;
    
    public bool haveSpearAttack;

    public bool haveKatanaSlash;
    
    public bool haveKatanaFeint;

    /// <summary>
    /// 弓
    /// </summary>
    public bool haveBow;
    
    /// <summary>
    /// 箭
    /// </summary>
    public int numberOfArrows;
    
    public bool haveLightArrow;
    
    /// <summary>
    /// 水晶弓
    /// </summary>
    public bool haveCrystalArrow;
    
    /// <summary>
    /// 黑水弓
    /// </summary>
    public bool haveDarkArrow;
    
    /// <summary>
    /// 血箭
    /// </summary>
    public bool haveBloodArrow;
    
    /// <summary>
    /// 真视之眼
    /// </summary>
    public bool haveTrueVisionArrow;
    
    public bool haveDark;

    public int potionMaxLoads;
    
    /// <summary>
    /// 黑之防御
    /// </summary>
    public bool haveDarkShield;
    
}

/// <summary>
/// One entry of BossRush.bossList, pairing a boss with its difficulty config.
/// </summary>
[Serializable]
public class BossRushBossInfo
{
    /// <summary>
    /// BossId
    /// </summary>
    public BossId id;

    public string bossName;

    public SingleBossDiffConfig config;

    /// <summary>
    /// 使用的难度
    /// </summary>
    public BossDifficulty diff;
}
