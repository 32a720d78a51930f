/*
 * Keeps one save slot as an in-memory Dictionary and writes it to PlayerPrefs as three parallel
 * "|"-joined strings: keys, values and type tags, stored under SLOT.KEYS{n}, SLOT.VALUES{n} and
 * SLOT.TYPES{n}. Initialize loads or creates the slot and starts SaveLoopCoroutine on the
 * GameManager. Save only marks the dictionary as changed; the loop waits for that flag, waits one
 * second, serialises all three strings and calls PlayerPrefs.Save. Global values skip the
 * dictionary and live as individual PlayerPrefs keys. Initialize must run before Load, Save,
 * DeleteKey or GameSlot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using static KingPerks;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;

public static partial class ESAsyncBackup
{
    /// <summary>
    /// Always holds SlotNumberKey with the slot number, which GameSlot reads to choose the
    /// PlayerPrefs keys written by the loop.
    /// </summary>
    private static volatile Dictionary<string, object> _currentSlot;
    
    private const string SlotNumberKey = "SlotNumber";

    private static Coroutine _saveCoroutine;

    /// <summary>
    /// The loop checks this only at the top of each pass, so after StopSave the next change is
    /// still written once before the loop ends.
    /// </summary>
    private static bool _continueSaving;
    private static bool _updated;
    
    private static string _serializeKeys;
    private static string _serializeValues;
    private static string _serializeTypes;

    /// <summary>
    /// _updated is cleared after both branches, so a new slot reaches PlayerPrefs only after its
    /// first Save call.
    /// </summary>
    public static void Initialize(int slot)
    {
        if (!SlotExists(slot))
        {
            _currentSlot = new Dictionary<string, object>();
            
            _currentSlot.Add(SlotNumberKey, slot);

            _updated = true;
        }
        else
        {
            var k = PlayerPrefs.GetString(SlotKeys(slot));
            var v = PlayerPrefs.GetString(SlotValues(slot));
            var t = PlayerPrefs.GetString(SlotTypes(slot));
            _currentSlot = Deserialize(k, v, t);
            Debug.Log($"Cargado slot{slot}");
        }

        _continueSaving = true;
        _updated = false;

        _saveCoroutine = PersistentSingleton<GameManager>.Instance.StartCoroutine(SaveLoopCoroutine());
    }

    public static void StopSave()
    {
        _continueSaving = false;
    }

    #region Slots

    /// <summary>
    /// The slot number is read from the dictionary, so it is serialised along with the rest of the
    /// data.
    /// </summary>
    public static int GameSlot => (int)_currentSlot[SlotNumberKey];

    public static bool SlotExists(int slot)
    {
        // A slot exists only when all three strings are stored.
        return PlayerPrefs.HasKey(SlotKeys(slot)) && PlayerPrefs.HasKey(SlotValues(slot)) &&
               PlayerPrefs.HasKey(SlotTypes(slot));
    }

    #endregion

    #region Get/Set

    public static bool KeyExists(string key)
    {
        return _currentSlot != null && _currentSlot.ContainsKey(key);
    }

    /// <summary>
    /// Reads the stored keys string, so it sees only what the loop last wrote, not unsaved changes
    /// in memory.
    /// </summary>
    public static bool KeyExistsInSlot(string key, int slot)
    {
        if (!SlotExists(slot))
            return false;

        var splitted = PlayerPrefs.GetString(SlotKeys(slot)).Split('|');

        return splitted.Contains(key);
    }

    public static bool KeyExistsGlobal(string key)
    {
        return PlayerPrefs.HasKey(key);
    }

    public static T Load<T>(string key)
    {
        // Throws if the key is missing or the stored value is not of type T.
        return (T)_currentSlot[key];
    }

    public static T Load<T>(string key, T defaultValue)
    {
        if (!_currentSlot.ContainsKey(key))
        {
            return defaultValue;
        }
        else
        {
            return Load<T>(key);
        }
    }

    /// <summary>
    /// Missing keys yield 0, 0f, "", false or an empty byte array; bools are read as ints where 1
    /// means true, and other types are parsed as JSON.
    /// </summary>
    public static T LoadGlobal<T>(string key)
    {
        if (typeof(T) == typeof(int))
        {
            return (T)(object)PlayerPrefs.GetInt(key, 0);
        }
        else if (typeof(T) == typeof(float))
        {
            return (T)(object)PlayerPrefs.GetFloat(key, 0f);
        }
        else if (typeof(T) == typeof(string))
        {
            return (T)(object)PlayerPrefs.GetString(key, "");
        }
        else if (typeof(T) == typeof(bool))
        {
            return (T)(object)(PlayerPrefs.GetInt(key, 0) == 1);
        }
        else if (typeof(T) == typeof(byte[]))
        {
            return (T)(object)Convert.FromBase64String(PlayerPrefs.GetString(key, ""));
        }
        else
        {
            return (T)JsonUtility.FromJson(PlayerPrefs.GetString(key), typeof(T));
        }
    }

    /// <summary>
    /// Parses the whole stored slot on every call just to read one key, and throws if the slot was
    /// never written.
    /// </summary>
    public static T LoadFromSlot<T>(string key, int slot)
    {
        if (!SlotExists(slot))
            throw new Exception("El Slot de guardado no existe");

        var k = PlayerPrefs.GetString(SlotKeys(slot));
        var v = PlayerPrefs.GetString(SlotValues(slot));
        var t = PlayerPrefs.GetString(SlotTypes(slot));
        return (T)Deserialize(k, v, t)[key];
    }

    public static void Save<T>(string key, T value)
    {
        if (_currentSlot.ContainsKey(key))
        {
            _currentSlot[key] = value;
        }
        else
        {
            _currentSlot.Add(key, value);
        }

        // Marks the dictionary as changed; the loop writes it at its next pass.
        _updated = true;
    }

    #endregion

    #region Delete

    public static void DeleteKey(string key)
    {
        // Does not set _updated, so the removal reaches PlayerPrefs only with the next Save.
        _currentSlot.Remove(key);
    }

    /// <summary>
    /// Removes only the stored strings; the in-memory dictionary is untouched and PlayerPrefs.Save
    /// is not called.
    /// </summary>
    public static void DeleteSlot(int slot)
    {
        PlayerPrefs.DeleteKey(SlotKeys(slot));
        PlayerPrefs.DeleteKey(SlotValues(slot));
        PlayerPrefs.DeleteKey(SlotTypes(slot));
    }

    #endregion

    #region Private Methods

    private static string SlotKeys(int slot)
    {
        // Slot 2 gives "SLOT.KEYS2"; the two sibling methods follow the same pattern.
        return "SLOT.KEYS" + slot;
    }

    private static string SlotValues(int slot)
    {
        return "SLOT.VALUES" + slot;
    }

    private static string SlotTypes(int slot)
    {
        return "SLOT.TYPES" + slot;
    }

    /// <summary>
    /// Dictionary keys are unique, so only the last key gets no "|" after it: {SlotNumber, Coins}
    /// gives "SlotNumber|Coins", and an empty slot gives "".
    /// </summary>
    public static string SerializeSlotKeys()
    {
        var i = 0;
        var k = new string[_currentSlot.Count];
        var keys = "";

        foreach (var key in _currentSlot.Keys)
        {
            k[i] = key;
            i++;
        }

        for (var j = 0; j < k.Length; j++)
        {
            keys += k[j];
            if (k[j] != k[k.Length - 1])
                keys += "|";
        }

        return keys;
    }

    /// <summary>
    /// Walks the same dictionary in the same order as SerializeSlotKeys, so the nth value lines up
    /// with the nth key as long as nothing changes between the calls.
    /// </summary>
    public static string SerializeSlotValues()
    {
        var i = 0;
        var v = new object[_currentSlot.Count];
        var values = "";

        foreach (var kvp in _currentSlot)
        {
            v[i] = kvp.Value;
            i++;
        }

        for (var j = 0; j < v.Length; j++)
        {
            switch (v[j])
            {
                case int:
                    values += v[j];
                    break;
                case float:
                    values += v[j];
                    break;
                case bool b:
                    values += b ? "TRUE" : "FALSE";
                    break;
                case string:
                    values += v[j];
                    break;
                case byte[] b:
                    values += Convert.ToBase64String(b);
                    break;
                case KingPerks.PerkId perk:
                    values += (int)perk;
                    break;
                case Vector3 vector3:
                    // A Vector3 of (1, 2, 3) is stored as "1;2;3"; Deserialize splits it on ';'.
                    values += vector3.x + ";" + vector3.y + ";" + vector3.z;
                    break;
                default:
                    values += JsonUtility.ToJson(v[j]);
                    break;
            }

            if (j != v.Length - 1)
                values += "|";
        }
        
        return values;
    }

    public static string SerializeSlotTypes()
    {
        var i = 0;
        var v = new object[_currentSlot.Count];
        var types = "";

        foreach (var kvp in _currentSlot)
        {
            v[i] = kvp.Value;
            i++;
        }

        for (var j = 0; j < v.Length; j++)
        {
            switch (v[j])
            {
                case int:
                    types += "int";
                    break;
                case float:
                    types += "float";
                    break;
                case bool:
                    types += "bool";
                    break;
                case string:
                    types += "string";
                    break;
                case byte[]:
                    types += "byteArray";
                    break;
                case KingPerks.PerkId:
                    types += "kingPerk";
                    break;
                case Vector3:
                    types += "Vector3";
                    break;
                default:
                    // Uses the assembly-qualified name so Deserialize can resolve it with
                    // Type.GetType; a null value is tagged "object".
                    types += v[j]?.GetType().AssemblyQualifiedName ?? "object";
                    break;
            }

            if (j != v.Length - 1)
                types += "|";
        }

        return types;
    }

    public static Dictionary<string, object>
        Deserialize(string k, string v, string t) //Each array has to have the same size (SlotNumber included)
    {
        // Keys "SlotNumber|Coins", values "2|15" and types "int|int" give {SlotNumber: 2, Coins:
        // 15}.
        var key = k.Split('|');
        var value = v.Split('|');
        var type = t.Split('|');

        var temp = new Dictionary<string, object>();

        for (var i = 0; i < key.Length; i++)
        {
            switch (type[i])
            {
                case "int":
                    temp.Add(key[i], int.Parse(value[i]));
                    break;
                case "float":
                    temp.Add(key[i], float.Parse(value[i]));
                    break;
                case "bool":
                    // Any text other than "TRUE" reads as false.
                    temp.Add(key[i], value[i] == "TRUE");
                    break;
                case "string":
                    temp.Add(key[i], value[i]);
                    break;
                case "byteArray":
                    temp.Add(key[i], Convert.FromBase64String(value[i]));
                    break;
                case "kingPerk":
                    temp.Add(key[i], (PerkId)int.Parse(value[i]));
                    break;
                case "Vector3":
                    var split = value[i].Split(';');
                    temp.Add(key[i], new Vector3(float.Parse(split[0]), float.Parse(split[1]), float.Parse(split[2])));
                    break;
                default:
                    temp.Add(key[i], JsonUtility.FromJson(value[i], Type.GetType(type[i])));
                    break;
            }
        }

        return temp;
    }

    private static IEnumerator SaveLoopCoroutine()
    {
        while (_continueSaving)
        {
            //Espero hasta que haya algÃºn cambio
            yield return new WaitUntil(() => _updated);
            _updated = false;
            
            yield return new WaitForSeconds(1);
            
            //Start processing
            Debug.Log($"Start {Time.unscaledTime}");
            
            _serializeKeys = SerializeSlotKeys();
            _serializeValues = SerializeSlotValues();
            _serializeTypes = SerializeSlotTypes();

            Debug.Log($"Mid {Time.unscaledTime}");

            // Written under the slot number held in the dictionary, not the one Initialize was
            // called with.
            PlayerPrefs.SetString(SlotKeys(GameSlot), _serializeKeys);
            PlayerPrefs.SetString(SlotValues(GameSlot), _serializeValues);
            PlayerPrefs.SetString(SlotTypes(GameSlot), _serializeTypes);

            PlayerPrefs.Save();

            Debug.Log($"End {Time.unscaledTime}");
        }
    }

    #endregion
}
