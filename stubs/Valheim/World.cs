// Stand-in for Valheim's world: the game and its player, messages, texts, effects, wards, building health,
// ships, doors, switches, day and night, biomes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

public interface Hoverable
{
    string GetHoverText();
    string GetHoverName();
}

public interface Interactable
{
    bool Interact(Humanoid user, bool hold, bool alt);
    bool UseItem(Humanoid user, ItemDrop.ItemData item);
}

public interface TextReceiver
{
    string GetText();
    void SetText(string text);
}

[AttributeUsage(AttributeTargets.Field)]
public class BitMaskAttribute : Attribute
{
    /// <summary>
    /// The type argument is ignored in this stub, whereas the game's attribute stores it.
    /// </summary>
    public BitMaskAttribute(Type type)
    {
    }
}

public class Game : MonoBehaviour
{
    public static Game instance;
    public static int m_worldLevel;
    public PlayerProfile m_playerProfile = new PlayerProfile("Viking", 1L);
    public float m_resourceRate = 1f;

    private void Awake()
    {
        instance = this;
    }

    public PlayerProfile GetPlayerProfile() => m_playerProfile;

    public int ScaleDrops(ItemDrop.ItemData item, int amount) => (int)Math.Round(amount * m_resourceRate);
}

public class PlayerProfile
{
    private readonly string m_playerName;
    private readonly long m_playerID;

    public PlayerProfile(string name, long id)
    {
        m_playerName = name;
        m_playerID = id;
    }

    public string GetName() => m_playerName;

    public long GetPlayerID() => m_playerID;
}

public class Humanoid : MonoBehaviour
{
    protected Inventory m_inventory;

    private void Awake()
    {
        m_inventory = new Inventory("Inventory", null, 8, 4);
    }

    public Inventory GetInventory() => m_inventory;

    public void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null)
    {
        if (this == Player.m_localPlayer && MessageHud.instance)
        {
            MessageHud.instance.ShowMessage(type, msg, amount, icon);
        }
    }
}

public class Player : Humanoid
{
    public static Player m_localPlayer;
    private long m_playerID;
    private bool m_attached;
    private string m_attachAnimation = "";

    /// <summary>
    /// The name is dropped in this stub, whereas the game's Player keeps both the ID and the name
    /// on its network object.
    /// </summary>
    public void SetPlayerID(long playerID, string name)
    {
        m_playerID = playerID;
    }

    public long GetPlayerID() => m_playerID;

    public bool IsAttached() => m_attached;

    public void AttachStart(Transform attachPoint, string attachAnimation)
    {
        m_attached = true;
        m_attachAnimation = attachAnimation;
        transform.position = attachPoint.position;
    }

    public void AttachStop()
    {
        m_attached = false;
        m_attachAnimation = "";
    }
}

public class MessageHud : MonoBehaviour
{
    public enum MessageType
    {
        TopLeft = 1,
        Center = 2
    }

    public static MessageHud instance;
    public Text m_messageCenterText;

    private void Awake()
    {
        instance = this;
        m_messageCenterText = gameObject.AddComponent<Text>();
    }

    /// <summary>
    /// Only center messages have an effect in this stub. A TopLeft message, its amount and its icon
    /// are dropped, whereas the game's hud lists such messages at the top left.
    /// </summary>
    public void ShowMessage(MessageType type, string text, int amount = 0, Sprite icon = null)
    {
        text = Localization.instance.Localize(text);
        if (type == MessageType.Center)
        {
            m_messageCenterText.text = text;
        }
    }
}

// No language files here: the $keys show as they are.
public class Localization
{
    public static readonly Localization instance = new Localization();

    public string Localize(string text) => text;
}

public class TextInput : MonoBehaviour
{
    public static TextInput instance;
    private TextReceiver m_queuedSign;
    private int m_charLimit;

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// In this stub no panel opens and the topic is dropped, whereas the game's TextInput shows a
    /// panel titled with the topic.
    /// </summary>
    public void RequestText(TextReceiver sign, string topic, int charLimit)
    {
        m_queuedSign = sign;
        m_charLimit = charLimit;
    }

    public bool IsVisible() => m_queuedSign != null;

    // The player types a text and presses enter.
    public void OnEnter(string text)
    {
        TextReceiver sign = m_queuedSign;
        m_queuedSign = null;
        sign?.SetText(text.Length > m_charLimit ? text.Substring(0, m_charLimit) : text);
    }
}

[Serializable]
public class EffectList
{
    public EffectData[] m_effectPrefabs = new EffectData[0];

    public GameObject[] Create(Vector3 basePos, Quaternion baseRot, Transform baseParent = null, float scale = 1f, int variant = -1)
    {
        return m_effectPrefabs.Where(e => e.m_enabled && e.m_prefab)
            .Select(e => baseParent ? UnityEngine.Object.Instantiate(e.m_prefab, baseParent) : UnityEngine.Object.Instantiate(e.m_prefab, basePos, baseRot))
            .ToArray();
    }

    [Serializable]
    public class EffectData
    {
        public GameObject m_prefab;
        public bool m_enabled = true;
    }
}

public class PrivateArea : MonoBehaviour
{
    private static readonly List<PrivateArea> m_allAreas = new List<PrivateArea>();
    public float m_radius = 32f;
    public List<long> m_permitted = new List<long>();

    private void Awake() => m_allAreas.Add(this);

    private void OnDestroy() => m_allAreas.Remove(this);

    /// <summary>
    /// In this stub every ward bars any player missing from its m_permitted list, whether the ward
    /// is switched on or not, and flash and wardCheck do nothing. In the game only an enabled ward
    /// bars access, its owner always passes, and flash makes the ward show its effect.
    /// </summary>
    public static bool CheckAccess(Vector3 point, float radius = 0f, bool flash = true, bool wardCheck = false)
    {
        long player = Player.m_localPlayer ? Player.m_localPlayer.GetPlayerID() : 0L;
        return !m_allAreas.Any(area => Vector3.Distance(area.transform.position, point) < area.m_radius + radius
            && !area.m_permitted.Contains(player));
    }
}

public class HitData
{
    public enum DamageModifier
    {
        Normal,
        Resistant,
        Weak,
        Immune,
        Ignore,
        VeryResistant,
        VeryWeak
    }

    [Serializable]
    public struct DamageModifiers
    {
        public DamageModifier m_blunt;
        public DamageModifier m_slash;
        public DamageModifier m_pierce;
    }
}

public class WearNTear : MonoBehaviour
{
    public float m_health = 100f;
    public HitData.DamageModifiers m_damages;
    public Action m_onDamaged;
    public Action m_onDestroyed;

    // The player removes the piece with the hammer.
    public void Remove()
    {
        m_onDestroyed?.Invoke();
        ZNetScene.instance.Destroy(gameObject);
    }
}

public class Ship : MonoBehaviour
{
    public enum Speed
    {
        Stop,
        Back,
        Slow,
        Half,
        Full
    }

    public GameObject m_sailObject;
    public float m_backwardForce = 0.5f;
    public float m_rudderSpeed = 0.5f;
    public float m_rudderRotationMax = 45f;
    public float m_stearForce = 0.5f;
    public Speed m_speed;
    private readonly List<Player> m_players = new List<Player>();
    private ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_nview.Register("Stop", RPC_Stop);
        InvokeRepeating("UpdateOwner", 1f, 1f);
    }

    private void RPC_Stop(long sender)
    {
        m_speed = Speed.Stop;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnTriggerEnter(Collider collider)
    {
        Player player = collider.GetComponent<Player>();
        if (player && !m_players.Contains(player))
        {
            m_players.Add(player);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnTriggerExit(Collider collider)
    {
        m_players.Remove(collider.GetComponent<Player>());
    }

    // One peer owns every ship: only players who left the world are let go.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateOwner()
    {
        m_players.RemoveAll(p => !p);
    }
}

public class Door : MonoBehaviour
{
    public string m_name = "door";
    public GameObject m_openEnable;
    public EffectList m_openEffects = new EffectList();
    public EffectList m_closeEffects = new EffectList();
}

public class GuidePoint : MonoBehaviour
{
    public GameObject m_ravenPrefab;
}

// The smelter the fishnet trap is made from; the mod takes it off.
public class Smelter : MonoBehaviour
{
}

public class Switch : MonoBehaviour, Interactable, Hoverable
{
    public delegate bool Callback(Switch caller, Humanoid user, ItemDrop.ItemData item);

    public delegate string TooltipCallback();

    public Callback m_onUse;
    public TooltipCallback m_onHover;
    public string m_hoverText = "";

    public bool Interact(Humanoid user, bool hold, bool alt) => !hold && m_onUse != null && m_onUse(this, user, null);

    public bool UseItem(Humanoid user, ItemDrop.ItemData item) => m_onUse != null && m_onUse(this, user, item);

    public string GetHoverText() => m_onHover != null ? m_onHover() : m_hoverText;

    public string GetHoverName() => m_hoverText;
}

public class EnvMan : MonoBehaviour
{
    public static EnvMan instance;
    public float m_dayLengthSec = 1200f;
    public bool m_debugTimeOfDay;
    public float m_debugTime = 0.5f;

    private void Awake()
    {
        instance = this;
    }

    public bool IsDaylight()
    {
        double day = m_debugTimeOfDay ? m_debugTime : ZNet.instance.GetTimeSeconds() % m_dayLengthSec / m_dayLengthSec;
        return day >= 0.25 && day < 0.75;
    }
}

public class Heightmap : MonoBehaviour
{
    [Flags]
    public enum Biome
    {
        None = 0,
        Meadows = 1,
        Swamp = 2,
        Mountain = 4,
        BlackForest = 8,
        Plains = 16,
        AshLands = 32,
        DeepNorth = 64,
        Ocean = 256,
        Mistlands = 512
    }

    private static readonly List<Heightmap> s_heightmaps = new List<Heightmap>();
    public Biome m_biome = Biome.Meadows;
    public int m_width = 32;
    public float m_scale = 1f;

    private void Awake() => s_heightmaps.Add(this);

    private void OnDestroy() => s_heightmaps.Remove(this);

    public static Biome FindBiome(Vector3 point)
    {
        float half(Heightmap h) => h.m_width * h.m_scale / 2f;
        Heightmap found = s_heightmaps.FirstOrDefault(h => Math.Abs(point.x - h.transform.position.x) <= half(h)
            && Math.Abs(point.z - h.transform.position.z) <= half(h));
        return found ? found.m_biome : Biome.None;
    }
}

// The main menu: StartWorld does what Valheim does from its start to a player standing in the world.
public class FejdStartup : MonoBehaviour
{
    private static List<GameObject> s_content;

    // The game's own prefabs, read from the content that ships with this stand-in.
    public static List<GameObject> Content()
    {
        if (s_content == null)
        {
            using (var stream = typeof(FejdStartup).Assembly.GetManifestResourceStream("valheim"))
            {
                s_content = AssetBundle.LoadFromStream(stream).LoadAllAssets<GameObject>().ToList();
            }
        }
        return s_content;
    }

    public static Player StartWorld()
    {
        List<GameObject> items = Content().Where(go => go.GetComponent<ItemDrop>()).ToList();
        ObjectDB prefabDB = Spawn<ObjectDB>("ObjectDB", false, db => db.m_items = items);
        prefabDB.m_recipes.Add(VanillaRecipe("Hammer", "Wood", 3, "Stone", 2));
        Spawn<ObjectDB>("FejdStartup", true, db => { }).CopyOtherDB(prefabDB);

        Spawn<ObjectDB>("_GameMain", true, db =>
        {
            db.m_items = new List<GameObject>(prefabDB.m_items);
            db.m_recipes = new List<Recipe>(prefabDB.m_recipes);
        });
        Spawn<ZNetScene>("_NetScene", true, scene => scene.m_prefabs = new List<GameObject>(Content()));
        Spawn<ZNet>("_ZNet", true, net => { });
        Spawn<Game>("_Game", true, game => { });
        Spawn<EnvMan>("_Environment", true, env => { });
        Spawn<MessageHud>("_Hud", true, hud => { });
        Spawn<TextInput>("_TextInput", true, input => { });

        PlayerProfile profile = Game.instance.GetPlayerProfile();
        Player player = Spawn<Player>("Player", true, p => p.gameObject.AddComponent<Collider>());
        player.SetPlayerID(profile.GetPlayerID(), profile.GetName());
        Player.m_localPlayer = player;
        return player;
    }

    // A scene object whose serialized fields are set before it awakes.
    private static T Spawn<T>(string name, bool active, Action<T> setup) where T : Component
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        T component = go.AddComponent<T>();
        setup(component);
        go.SetActive(active);
        return component;
    }

    private static Recipe VanillaRecipe(string item, params object[] costs)
    {
        Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
        recipe.name = "Recipe_" + item;
        recipe.m_item = Content().Find(go => go.name == item).GetComponent<ItemDrop>();
        recipe.m_resources = costs.Chunk(2).Select(c => new Piece.Requirement
        {
            m_resItem = Content().Find(go => go.name == (string)c[0]).GetComponent<ItemDrop>(),
            m_amount = (int)c[1]
        }).ToArray();
        return recipe;
    }
}
