/*
 * Base class for loot items, plus the registry and loot tables that create them. Each item type
 * registers a PlunderFactory through AddFactory, keyed by both its class name and its data asset
 * class name. LoadAllData then has every factory load its assets, after which items can be built
 * by name, by data asset or from a PlunderSave. Once InitializeLists has run, PlunderList buckets
 * catalog items into levels by cost and rolls per-level drops through LevelContent and
 * RangeContent. PlunderData derives boosted cost and display name from a base item.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using QuareVia;

namespace Dungeon {
abstract public class Plunder {

    /// <summary>
    /// Registration order, used by LoadAllData. The two dictionaries map class names to the same
    /// factory objects.
    /// </summary>
    private static List<PlunderFactory> s_factories = new List<PlunderFactory>();
    private static Dictionary<string, PlunderFactory> s_factoryByType = new Dictionary<string, PlunderFactory>();
    private static Dictionary<string, PlunderFactory> s_factoryByData = new Dictionary<string, PlunderFactory>();

    private string m_name;
    private PlunderData m_data;

    abstract public SlotInterface slotInterface { get; }

    abstract public PlunderSave GetSave();

    public string name {
        get { return m_name; }
    }

    public virtual Sprite uiSprite {
        get { return m_data.uiSprite; }
    }

    //
    // Factory
    //

    protected static void AddFactory(Type type, Type dataType, PlunderFactory factory) {
        // Registers only when every argument is present and neither name is taken. Otherwise it
        // logs and changes none of the three collections, so they stay in step.
        if (type == null) {
            Debug.LogError("Plunder factory type null");
        } else if (dataType == null) {
            Debug.LogError("Plunder factory data type null: " + type.Name);
        } else if (factory == null) {
            Debug.LogError("Plunder factory null: " + type.Name);
        } else if (s_factoryByType.ContainsKey(type.Name)) {
            Debug.LogError("Plunder factory type exists: " + type.Name);
        } else if (s_factoryByData.ContainsKey(dataType.Name)) {
            Debug.LogError("Plunder factory data type exists: " + dataType.Name);
        } else {
            s_factories.Add(factory);
            s_factoryByType.Add(type.Name, factory);
            s_factoryByData.Add(dataType.Name, factory);
        }
    }

    protected void InitializePlunder(string name, PlunderData data) {
        // Falls back to "Plunder" when no name is given. IsExactDuplicate compares this name.
        m_name = name != null ? name : "Plunder";
        m_data = data;
    }

    /// <summary>
    /// Factories registered after this call are not loaded by it. With none registered, it only
    /// logs.
    /// </summary>
    public static void LoadAllData() {
        if (s_factoryByType.Count > 0) {
            foreach (var factory in s_factories) {
                factory.LoadData();
            }
        } else {
            Debug.LogError("Plunder factories empty");
        }
    }

    /// <summary>
    /// type is a class name such as "Helmet" and variant a data asset name. The item is built with
    /// no save, so it starts fresh.
    /// </summary>
    public static Plunder GetByName(string type, string variant) {
        if (String.IsNullOrEmpty(type)) {
            Debug.LogError("Plunder get type empty");
        } else if (!s_factoryByType.ContainsKey(type)) {
            Debug.LogError("Plunder get type missing: " + type);
        } else {
            return s_factoryByType[type].GetByName(variant);
        }
        return null;
    }

    public static Plunder GetByData(ScriptableObject data) {
        if (data == null) {
            Debug.LogError("Plunder get data missing");
        } else if (!s_factoryByData.ContainsKey(data.GetType().Name)) {
            Debug.LogError("Plunder get data type missing: " + data.GetType().Name);
        } else {
            return s_factoryByData[data.GetType().Name].GetByData(data);
        }
        return null;
    }

    /// <summary>
    /// Dispatches on save.type, the class name written by GetSave. The variant is checked by the
    /// factory.
    /// </summary>
    public static Plunder GetBySave(PlunderSave save) {
        if (save == null) {
            Debug.LogError("Plunder get save missing");
        } else if (!s_factoryByType.ContainsKey(save.type)) {
            Debug.LogError("Plunder get save type missing: " + save.type);
        } else {
            return s_factoryByType[save.type].GetBySave(save);
        }
        return null;
    }

    //
    // Plunder
    //

    public SpriteCache CreateSprite(ContainerCache parent) {
        // Takes a pooled SpriteCache keyed by the sprite's name and draws it on the drop layer.
        // Returns null when the item has no UI sprite.
        Sprite sprite = uiSprite;
        if (sprite != null) {
            SpriteCache cache = SpriteCache.SpritePool.TakeFrom(sprite.name, parent);
            cache.Set(sprite, SpriteTile.TileLayer.defaultMaterial, Color.white, Drop.DROP_LAYER, Drop.DROP_PLUNDER_ORDER);
            return cache;
        }
        return null;
    }

    public virtual bool IsExactDuplicate(Plunder plunder) {
        // True only for the same runtime class and the same name. A null argument gives false.
        return ((plunder != null) && (plunder.GetType() == this.GetType()) && (plunder.name == name));
    }

    public virtual bool UpgradeCondition(Plunder plunder) {
        return false;
    }

    public virtual bool ProcessTurn(float turnDeltaTime) {
        return false;
    }

    public virtual void AccumulateTraits(Attributes traits) {
    }
}


[Serializable]
public class PlunderData {
    public enum Origin {
        COMMON,
        CUSTOM,
        MISSION,
        QUEST,
        MONSTER
    }

    public const string DATA_ROOT = "Plunders/";
    public const string RESOURCE_ROOT = "Dungeon/" + DATA_ROOT;

    [SerializeField, Header("Plunder")]
    private SlotData.Kind m_slot;

    [SerializeField]
    private string m_displayName;

    [SerializeField]
    private Sprite m_uiSprite;

    [SerializeField]
    private int m_baseCost;

    public SlotData.Kind slot {
        get { return m_slot; }
    }

    public Sprite uiSprite {
        get { return m_uiSprite; }
    }

    public int baseCost {
        get { return m_baseCost; }
    }

    /// <summary>
    /// Only COMMON and CUSTOM origins may drop; MISSION, QUEST and MONSTER may not.
    /// </summary>
    public static bool ValidDrop(Origin origin) {
        return ((origin == PlunderData.Origin.COMMON) || (origin == PlunderData.Origin.CUSTOM));
    }

    /// <summary>
    /// An empty name or null sprite leaves the current value in place, so either can be overridden
    /// alone.
    /// </summary>
    public void SetDisplay(string name, Sprite sprite) {
        if (!string.IsNullOrEmpty(name)) {
            m_displayName = name;
        }
        if (sprite != null) {
            m_uiSprite = sprite;
        }
    }

    public string GetDisplayName(BoostData boost) {
        if (boost == null) {
            return m_displayName;
        }
        // For example, bonus 2, prefix "Sturdy" and suffix "of Ward" on "Helm" give "+2 Sturdy
        // Helm of Ward".
        return "+" + boost.bonus + " " + boost.displayPrefix + " " + m_displayName + " " + boost.displaySuffix;
    }

    /// <summary>
    /// Scales the base cost by costScale and truncates to int, then multiplies by boostCostScale
    /// once per bonus point. For example, base 10, costScale 1.5, boostCostScale 3 and bonus 2 give
    /// 15, then 45, then 135.
    /// </summary>
    public int GetBoostCost(BoostData boost) {
        int cost = m_baseCost;
        if (boost != null) {
            cost = (int)(cost * boost.costScale);
            int scale = Master.instance.boostCostScale;
            for (int i=0; i<boost.bonus; ++i) {
                cost *= scale;
            }
        }
        return cost;
    }
}


[Serializable]
public class RangeContent {
    [SerializeField, Header("Level")]
    private int m_level;
    [SerializeField]
    private float m_chance;
    [SerializeField]
    private bool m_scarce;

    /// <summary>
    /// Makes one sure draw per whole unit of m_chance, then a last draw with the leftover fraction
    /// as its probability: 2.5 gives two sure draws and a 50% third. SCARCE draws from all items at
    /// m_level, otherwise only from COMMON-origin ones.
    /// </summary>
    public void AppendStores(List<ScriptableObject> stores) {
        var include = m_scarce ? PlunderList.Include.SCARCE : PlunderList.Include.COMMON;
        for (float whole=m_chance; whole>0f; whole-=1f) {
            if ((whole >= 1f) || (whole >= UnityEngine.Random.Range(0f, 1f))) {
                var store = PlunderList.GetRandomPlunder(m_level, include);
                if (store != null) {
                    stores.Add(store);
                }
            }
        }
    }
}


[Serializable]
public class LevelContent {
    [SerializeField, Header("Treasure")]
    private int m_valueCap;

    [SerializeField]
    private float m_potionChance;

    [SerializeField]
    private List<RangeContent> m_levelRange;

    public int valueCap { get { return m_valueCap; } }

    public void AddPlunder(List<ScriptableObject> stores) {
        // Uses the same whole-plus-fraction rule as RangeContent. Each potion is a separate clone
        // of the master empty potion, and potions come before range draws in the list.
        for (float whole=m_potionChance; whole>0f; whole-=1f) {
            if ((whole >= 1f) || (whole >= UnityEngine.Random.Range(0f, 1f))) {
                var potion = UnityEngine.Object.Instantiate(Master.instance.emptyPotion); // clone
                potion.Initialize(1);
                stores.Add(potion);
            }
        }

        foreach (var range in m_levelRange) {
            range.AppendStores(stores);
        }
    }
}


/// <summary>
/// One instance becomes the static instance through InitializeLists. Until then, the static methods
/// log and return nothing.
/// </summary>
public class PlunderList : ScriptableObject {
    public const string DATA_FOLDER = "Plunders";

    public enum Include {
        COMMON,
        SCARCE
    }

    static private PlunderList s_instance = null;

    [SerializeField]
    private List<LevelContent> m_levels;

    [SerializeField]
    private List<ScriptableObject> m_lists;

    /// <summary>
    /// Map level index to catalog items. m_allPlunder holds every item; m_commonPlunder holds only
    /// COMMON-origin ones.
    /// </summary>
    private Dictionary<int, List<ScriptableObject>> m_allPlunder = new Dictionary<int, List<ScriptableObject>>();
    private Dictionary<int, List<ScriptableObject>> m_commonPlunder = new Dictionary<int, List<ScriptableObject>>();

    public void InitializeLists() {
        if (s_instance != null) {
            Debug.LogError("Plunder lists already initialized");
            return;
        }

        // Each entry must be a SlotListInterface such as HelmetList. Its full item list is read,
        // and each item goes to the level its slot cost fits. Items costing more than every cap
        // are left out.
        foreach (var list in m_lists) {
            if (list is SlotListInterface) {
                var slotList = list as SlotListInterface;
                var items = slotList.GetListItems(null);
                foreach (var item in items) {
                    var value = item as ScriptableObject;
                    if (value != null) {
                        int level = LevelFromCost(item.slotCost);
                        if (level >= 0) {
                            AddPlunder(m_allPlunder, level, value);
                            if (item.slotOrigin == PlunderData.Origin.COMMON) {
                                AddPlunder(m_commonPlunder, level, value);
                            }
                        }
                    } else {
                        Debug.LogError("Level plunder item invalid: " + item.slotDisplayName);
                    }
                }
            } else {
                Debug.LogError("Level plunder list invalid: " + list.name);
            }
        }

        s_instance = this;
    }

    static public List<ScriptableObject> AddLevelPlunder(int level) {
        var stores = new List<ScriptableObject>();

        if (s_instance != null) {
            // Out-of-range levels are logged and clamped: with five levels, 7 uses level 4 and -2
            // uses level 0.
            if ((level < 0) || (level >= s_instance.m_levels.Count)) {
                Debug.LogError("Add plunder level clamped: " + level);
            }

            level = Mathf.Clamp(level, 0, s_instance.m_levels.Count-1);
            s_instance.m_levels[level].AddPlunder(stores);
        } else {
            Debug.LogError("Plunder levels not initialized");
        }

        return stores;
    }

    static public ScriptableObject GetRandomPlunder(int level, Include include) {
        if (s_instance == null) {
            Debug.LogError("Plunder levels not initialized");
            return null;
        }

        ScriptableObject store = null;
        var dictionary = (include == Include.SCARCE) ? s_instance.m_allPlunder : s_instance.m_commonPlunder;
        if (!dictionary.ContainsKey(level)) {
            Debug.LogError("Plunder level missing: " + level + "[" + include + "]");
        } else {
            var plunder = dictionary[level];
            if ((plunder == null) || (plunder.Count < 1)) {
                Debug.LogError("Plunder level empty: " + level + "[" + include + "]");
            } else {
                int index = UnityEngine.Random.Range(0, plunder.Count);
                store = plunder[index];
            }
        }

        return store;
    }

    /// <summary>
    /// Returns the first level whose cap is at least the cost. With caps 50, 200 and 1000, cost 120
    /// gives 1 and cost 5000 gives -1.
    /// </summary>
    private int LevelFromCost(int cost) {
        for (int i=0; i<m_levels.Count; ++i) {
            if (cost <= m_levels[i].valueCap) {
                return i;
            }
        }
        return -1;
    }

    private void AddPlunder(Dictionary<int, List<ScriptableObject>> dictionary, int level, ScriptableObject plunder) {
        List<ScriptableObject> list;
        if (dictionary.ContainsKey(level)) {
            list = dictionary[level];
        } else {
            list = new List<ScriptableObject>();
            dictionary[level] = list;
        }

        list.Add(plunder);
    }
}


/// <summary>
/// Generic factory for item type T and data type D. All three lookups read the name table that
/// LoadData fills, so LoadData must run first.
/// </summary>
public class PlunderResource<T,D> : PlunderFactory where T : Plunder where D : ScriptableObject {

    public delegate T Factory(ScriptableObject data, PlunderSave save);

    private string m_resourcePath;
    private Factory m_factory;
    private Dictionary<string, D> m_dataByName = new Dictionary<string, D>();

    public PlunderResource(Factory factory, string path) {
        m_resourcePath = path;
        m_factory = factory;
        if (string.IsNullOrEmpty(m_resourcePath)) {
            Debug.LogError(typeof(T).Name + " resource path missing");
        }
        if (m_factory == null) {
            Debug.LogError(typeof(T).Name + " resource factory missing");
        }
    }

    public void LoadData() {
        if (!string.IsNullOrEmpty(m_resourcePath)) {
            D[] array = Resources.LoadAll<D>(m_resourcePath);
            foreach (var data in array) {
                // Keys are asset names, which GetSave writes as the variant. Dictionary.Add throws
                // on a name already present, including names added by an earlier call.
                m_dataByName.Add(data.name, data);
            }
            if (m_dataByName.Count < 1) {
                Debug.LogError(typeof(T).Name + " no resource at: " + m_resourcePath);
            }
        } else {
            Debug.LogError(typeof(T).Name + " resource path missing");
        }
    }

    public Plunder GetByName(string variant) {
        if (string.IsNullOrEmpty(variant)) {
            Debug.LogError(typeof(T).Name + " resource variant empty");
        } else if (!m_dataByName.ContainsKey(variant)) {
            Debug.LogError(typeof(T).Name + " resource missing: " + variant);
        } else {
            return GetByData(m_dataByName[variant]);
        }
        return null;
    }

    public Plunder GetByData(ScriptableObject data) {
        if (data == null) {
            Debug.LogError(typeof(T).Name + " resource data missing");
        } else if (m_factory == null) {
            Debug.LogError(typeof(T).Name + " resource factory missing");
        } else {
            return m_factory.Invoke(data, null);
        }
        return null;
    }

    /// <summary>
    /// The save must name exactly this item class and a loaded variant before it is passed to the
    /// factory along with that data.
    /// </summary>
    public Plunder GetBySave(PlunderSave save) {
        if (save == null) {
            Debug.LogError(typeof(T).Name + " resource save missing");
        } else if (m_factory == null) {
            Debug.LogError(typeof(T).Name + " resource factory missing");
        } else if (string.IsNullOrEmpty(save.type)) {
            Debug.LogError(typeof(T).Name + " resource save type empty");
        } else if (save.type != typeof(T).Name) {
            Debug.LogError(typeof(T).Name + " resource save type mismatch: " + save.type);
        } else if (string.IsNullOrEmpty(save.variant)) {
            Debug.LogError(typeof(T).Name + " resource save variant empty");
        } else if (!m_dataByName.ContainsKey(save.variant)) {
            Debug.LogError(typeof(T).Name + " resource save variant missing: " + save.variant);
        } else {
            return m_factory.Invoke(m_dataByName[save.variant], save);
        }
        return null;
    }
}


}
