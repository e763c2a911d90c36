// Stand-in for Valheim's networking on one peer: ZDO, ZDOVars, ZNetView, ZNet, ZNetScene, ZLog and the
// stable string hash. The one peer owns every ZDO but one that a test gives to another peer (SetOwner), as a
// second client sees it; an RPC reaches the handler here at once.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public static class StringExtensionMethods
{
    // FNV-1a: the same number for the same text in every run.
    public static int GetStableHashCode(this string str)
    {
        uint hash = 2166136261;
        foreach (char c in str)
        {
            hash = (hash ^ c) * 16777619;
        }
        return (int)hash;
    }
}

public class ZDO
{
    private readonly Dictionary<int, float> m_floats = new Dictionary<int, float>();
    private readonly Dictionary<int, int> m_ints = new Dictionary<int, int>();
    private readonly Dictionary<int, long> m_longs = new Dictionary<int, long>();
    private readonly Dictionary<int, string> m_strings = new Dictionary<int, string>();
    private long m_owner = ZNet.GetUID();

    public void SetOwner(long uid) => m_owner = uid;
    public bool IsOwner() => m_owner == ZNet.GetUID();

    public void Set(string name, int value) => Set(name.GetStableHashCode(), value);
    public void Set(string name, string value) => Set(name.GetStableHashCode(), value);
    public void Set(string name, bool value) => Set(name.GetStableHashCode(), value);
    public void Set(int hash, float value) => m_floats[hash] = value;
    public void Set(int hash, int value) => m_ints[hash] = value;
    public void Set(int hash, long value) => m_longs[hash] = value;
    public void Set(int hash, string value) => m_strings[hash] = value;
    public void Set(int hash, bool value) => m_ints[hash] = value ? 1 : 0;

    public int GetInt(string name, int defaultValue = 0) => GetInt(name.GetStableHashCode(), defaultValue);
    public long GetLong(string name, long defaultValue = 0L) => GetLong(name.GetStableHashCode(), defaultValue);
    public string GetString(string name, string defaultValue = "") => GetString(name.GetStableHashCode(), defaultValue);
    public bool GetBool(string name, bool defaultValue = false) => GetBool(name.GetStableHashCode(), defaultValue);
    public float GetFloat(int hash, float defaultValue = 0f) => m_floats.TryGetValue(hash, out float v) ? v : defaultValue;
    public int GetInt(int hash, int defaultValue = 0) => m_ints.TryGetValue(hash, out int v) ? v : defaultValue;
    public long GetLong(int hash, long defaultValue = 0L) => m_longs.TryGetValue(hash, out long v) ? v : defaultValue;
    public string GetString(int hash, string defaultValue = "") => m_strings.TryGetValue(hash, out string v) ? v : defaultValue;
    public bool GetBool(int hash, bool defaultValue = false) => m_ints.TryGetValue(hash, out int v) ? v != 0 : defaultValue;
}

public static class ZDOVars
{
    public static readonly int s_creatorName = "creatorName".GetStableHashCode();
    public static readonly int s_owner = "owner".GetStableHashCode();
    public static readonly int s_ownerName = "ownerName".GetStableHashCode();
    public static readonly int s_bakeTimer = "bakeTimer".GetStableHashCode();
    public static readonly int s_fuel = "fuel".GetStableHashCode();
    public static readonly int s_queued = "queued".GetStableHashCode();
    public static readonly int s_item0 = "item0".GetStableHashCode();
    public static readonly int s_startTime = "StartTime".GetStableHashCode();
    public static readonly int s_accTime = "accTime".GetStableHashCode();
    public static readonly int s_spawnAmount = "SpawnAmount".GetStableHashCode();
    public static readonly int s_spawnOre = "SpawnOre".GetStableHashCode();
    public static readonly int s_lastTime = "lastTime".GetStableHashCode();
    public static readonly int s_level = "level".GetStableHashCode();
}

public class ZNetView : MonoBehaviour
{
    public const long Everybody = 0L;

    // The ZDO that the next ZNetView to awake takes: set it to load a saved object again.
    public static ZDO m_initZDO;

    private ZDO m_zdo;
    private readonly Dictionary<string, Delegate> m_functions = new Dictionary<string, Delegate>();

    private void Awake()
    {
        m_zdo = m_initZDO ?? new ZDO();
        m_initZDO = null;
    }

    public bool IsValid() => m_zdo != null;

    public ZDO GetZDO() => m_zdo;

    public bool IsOwner() => m_zdo != null && m_zdo.IsOwner();

    public void ResetZDO() => m_zdo = null;

    public void Register(string name, Action<long> f) => m_functions[name] = f;

    public void Register<T>(string name, Action<long, T> f) => m_functions[name] = f;

    public void Register<T, U>(string name, Action<long, T, U> f) => m_functions[name] = f;

    public void InvokeRPC(string method, params object[] parameters) => InvokeRPC(Everybody, method, parameters);

    /// <summary>
    /// The target is ignored in this stub: the handler registered on this view runs at once with
    /// this peer's ID as sender, whichever peer is named. In the game an RPC aimed at another peer
    /// does not run locally.
    /// </summary>
    public void InvokeRPC(long target, string method, params object[] parameters)
    {
        if (!m_functions.TryGetValue(method, out Delegate f))
        {
            ZLog.LogWarning("No rpc " + method + " on " + name);
            return;
        }
        int taken = f.Method.GetParameters().Length - 1;
        f.DynamicInvoke(new object[] { ZNet.GetUID() }.Concat(parameters.Take(taken)).ToArray());
    }
}

public class ZNet : MonoBehaviour
{
    public static ZNet instance;
    private static readonly long s_uid = DateTime.UtcNow.Ticks;

    // World seconds when Time.time was 0: noon of the first day.
    public double m_netTime = 600.0;

    private void Awake()
    {
        instance = this;
    }

    public static long GetUID() => s_uid;

    public double GetTimeSeconds() => m_netTime + Time.time;

    public DateTime GetTime() => new DateTime(2000, 1, 1).AddSeconds(GetTimeSeconds());
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();
    private readonly Dictionary<int, GameObject> m_namedPrefabs = new Dictionary<int, GameObject>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
        foreach (GameObject prefab in m_prefabs)
        {
            m_namedPrefabs[prefab.name.GetStableHashCode()] = prefab;
        }
    }

    public GameObject GetPrefab(string name) => GetPrefab(name.GetStableHashCode());

    public GameObject GetPrefab(int hash) => m_namedPrefabs.TryGetValue(hash, out GameObject prefab) ? prefab : null;

    // As in the game: the object lets go of its ZDO first, then it is destroyed.
    public void Destroy(GameObject go)
    {
        ZNetView view = go.GetComponent<ZNetView>();
        if ((bool)view)
        {
            view.ResetZDO();
        }
        UnityEngine.Object.Destroy(go);
    }
}

public static class ZLog
{
    public static void Log(object o) => Debug.Log(o);

    public static void LogWarning(object o) => Debug.LogWarning(o);
}
