// Stand-in of the game's core (defs, things, maps, zones, game and map components, mod loading and
// keyed translations): only the members the mod and the example call, doing their work plainly.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using RimWorld;
using UnityEngine;

namespace Verse
{
    public class Def
    {
        public string defName;
        public string label;

        public string LabelCap => label.NullOrEmpty() ? label : char.ToUpperInvariant(label[0]) + label.Substring(1);
    }

    public enum ThingCategory { Item, Building, Pawn }

    public class ThingDef : Def
    {
        public ThingCategory category;
        public int size = 1;
        public Texture2D uiIcon;
        public Color uiIconColor = Color.white;

        /// <summary>
        /// Checks only the category and ignores willMinifyIfPossible, which in the game lets a
        /// minifiable building count as storable.
        /// </summary>
        public bool EverStorable(bool willMinifyIfPossible) => category == ThingCategory.Item;
    }

    public class ThingCategoryDef : Def
    {
        public List<ThingCategoryDef> childCategories = new List<ThingCategoryDef>();
        public List<ThingDef> childThingDefs = new List<ThingDef>();

        public IEnumerable<ThingDef> SortedChildThingDefs => childThingDefs.OrderBy(def => def.label);

        public IEnumerable<ThingDef> DescendantThingDefs => childThingDefs.Concat(childCategories.SelectMany(child => child.DescendantThingDefs));
    }

    public static class DefDatabase<T> where T : Def
    {
        private static readonly Dictionary<string, T> defs = new Dictionary<string, T>();

        public static void Add(T def) => defs[def.defName] = def;

        public static T GetNamedSilentFail(string defName) => defName != null && defs.TryGetValue(defName, out T def) ? def : null;
    }

    public class TreeNode_ThingCategory
    {
        public ThingCategoryDef catDef;
    }

    /// <summary>The display root is the category named "Root", as the example's defs set it up.</summary>
    public class ThingFilter : IExposable
    {
        private List<ThingDef> allowedDefs = new List<ThingDef>();

        public ThingFilter()
        {
        }

        /// <summary>
        /// Drops the callback; the game's filter calls it whenever an allowance changes, so
        /// SetAllow here notifies no one.
        /// </summary>
        public ThingFilter(Action settingsChangedCallback)
        {
        }

        public IEnumerable<ThingDef> AllowedThingDefs => allowedDefs;

        public TreeNode_ThingCategory DisplayRootCategory => new TreeNode_ThingCategory { catDef = DefDatabase<ThingCategoryDef>.GetNamedSilentFail("Root") };

        public bool Allows(ThingDef def) => allowedDefs.Contains(def);

        public void SetAllow(ThingDef def, bool allow)
        {
            allowedDefs.Remove(def);
            if (allow)
            {
                allowedDefs.Add(def);
            }
        }

        public void SetAllow(ThingCategoryDef category, bool allow)
        {
            foreach (ThingDef def in category.DescendantThingDefs)
            {
                SetAllow(def, allow);
            }
        }

        public void ExposeData() => Scribe_Collections.Look(ref allowedDefs, "allowedDefs", LookMode.Def);
    }

    /// <summary>
    /// Has no y, and IsValid tests x, while the game's IntVec3 carries x, y and z, with Invalid at
    /// -1000 in each and validity meaning y is not negative.
    /// </summary>
    public struct IntVec3
    {
        public int x, z;

        public IntVec3(int x, int z)
        {
            this.x = x;
            this.z = z;
        }

        public static IntVec3 Invalid => new IntVec3(-1000, -1000);

        public bool IsValid => x > -1000;

        public override string ToString() => $"({x}, {z})";
    }

    public struct LocalTargetInfo
    {
        private Thing thing;
        private IntVec3 cell;

        public Thing Thing => thing;

        public IntVec3 Cell => thing?.Position ?? cell;

        public bool IsValid => thing != null || cell.IsValid;

        public static implicit operator LocalTargetInfo(Thing t) => new LocalTargetInfo { thing = t, cell = IntVec3.Invalid };

        public static implicit operator LocalTargetInfo(IntVec3 c) => new LocalTargetInfo { cell = c };
    }

    public static class GridsUtility
    {
        public static SlotGroup GetSlotGroup(this IntVec3 cell, Map map) => map.AllSlotGroups().FirstOrDefault(group => group.parent.AllSlotCellsList().Contains(cell));
    }

    public class SlotGroup
    {
        public ISlotGroupParent parent;

        public SlotGroup(ISlotGroupParent parent) => this.parent = parent;

        public IEnumerable<Thing> HeldThings => parent.Map.listerThings.AllThings.Where(t => t.def.category == ThingCategory.Item && parent.AllSlotCellsList().Contains(t.Position)).ToList();
    }

    public enum DestroyMode { Vanish, Deconstruct }

    public class Thing
    {
        private static int nextId = 1;

        public ThingDef def;
        public int stackCount = 1;
        public int thingIDNumber = nextId++;
        public IntVec3 Position;

        public Map Map { get; private set; }

        public bool Spawned => Map != null;

        public Faction Faction { get; private set; }

        public string LabelCap => def.LabelCap;

        public void SetFaction(Faction faction) => Faction = faction;

        public string GetUniqueLoadID() => "Thing_" + def.defName + thingIDNumber;

        public virtual void SpawnSetup(Map map)
        {
            Map = map;
            map.listerThings.AllThings.Add(this);
        }

        /// <summary>
        /// Ignores the mode, so deconstructing refunds nothing, and tells no lister,
        /// listerHaulables included, that the thing is gone, unlike the game's despawn.
        /// </summary>
        public virtual void Destroy(DestroyMode mode = DestroyMode.Vanish)
        {
            Map?.listerThings.AllThings.Remove(this);
            Map = null;
        }

        public virtual IEnumerable<Gizmo> GetGizmos()
        {
            yield break;
        }

        public virtual string GetInspectString() => string.Empty;
    }

    public class Pawn : Thing
    {
        public Verse.AI.Job CurJob;

        public override void SpawnSetup(Map map)
        {
            base.SpawnSetup(map);
            map.mapPawns.AllPawnsSpawned.Add(this);
        }
    }

    public static class GenSpawn
    {
        public static T Spawn<T>(T thing, IntVec3 cell, Map map) where T : Thing
        {
            thing.Position = cell;
            thing.SpawnSetup(map);
            map.listerHaulables.Notify_Spawned(thing);
            return thing;
        }
    }

    public class ListerThings
    {
        public List<Thing> AllThings = new List<Thing>();
    }

    public class MapPawns
    {
        public List<Pawn> AllPawnsSpawned = new List<Pawn>();
    }

    public abstract class Zone
    {
        private static int nextId = 1;

        public int ID = nextId++;
        public string label;
        public ZoneManager zoneManager;
        public List<IntVec3> cells = new List<IntVec3>();

        public Map Map => zoneManager?.map;

        public string GetUniqueLoadID() => "Zone_" + ID;

        public virtual IEnumerable<Gizmo> GetGizmos()
        {
            yield break;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public virtual string GetInspectString() => cells.Count + " cells";

        public virtual void PostDeregister()
        {
        }
    }

    public class ZoneManager
    {
        public Map map;
        public List<Zone> AllZones = new List<Zone>();

        public ZoneManager(Map map) => this.map = map;

        public void RegisterZone(Zone zone)
        {
            zone.zoneManager = this;
            AllZones.Add(zone);
        }

        public void DeregisterZone(Zone zone)
        {
            AllZones.Remove(zone);
            zone.PostDeregister();
        }
    }

    public class Map
    {
        public ListerThings listerThings = new ListerThings();
        public MapPawns mapPawns = new MapPawns();
        public ZoneManager zoneManager;
        public DesignationManager designationManager;
        public ListerHaulables listerHaulables;
        public List<MapComponent> components;

        public Map()
        {
            zoneManager = new ZoneManager(this);
            designationManager = new DesignationManager(this);
            listerHaulables = new ListerHaulables(this);
            components = GenTypes.CreateAll<MapComponent>(this);
        }

        public T GetComponent<T>() where T : MapComponent => components.OfType<T>().FirstOrDefault();

        public IEnumerable<SlotGroup> AllSlotGroups() => listerThings.AllThings.OfType<ISlotGroupParent>().Concat(zoneManager.AllZones.OfType<ISlotGroupParent>()).Select(parent => parent.GetSlotGroup());
    }

    public abstract class MapComponent : IExposable
    {
        public Map map;

        protected MapComponent(Map map) => this.map = map;

        public virtual void ExposeData()
        {
        }
    }

    public abstract class GameComponent : IExposable
    {
        public virtual void ExposeData()
        {
        }

        public virtual void FinalizeInit()
        {
        }

        public virtual void LoadedGame()
        {
        }
    }

    public class Game
    {
        public List<Map> Maps = new List<Map>();
        public List<GameComponent> components;

        public Game() => components = GenTypes.CreateAll<GameComponent>(this);

        public T GetComponent<T>() where T : GameComponent => components.OfType<T>().FirstOrDefault();

        public void FinalizeInit() => components.ForEach(component => component.FinalizeInit());
    }

    public static class Current
    {
        public static Game Game;
    }

    public static class Find
    {
        public static WindowStack WindowStack { get; } = new WindowStack();
    }

    public static class GenTypes
    {
        /// <summary>Creates one of every concrete subclass of T in the loaded assemblies, as the game does for components.</summary>
        public static List<T> CreateAll<T>(object owner) => AllTypes().Where(type => type.IsSubclassOf(typeof(T)) && !type.IsAbstract).Select(type => (T)Activator.CreateInstance(type, owner)).ToList();

        public static Type GetTypeInAnyAssembly(string name) => AllTypes().FirstOrDefault(type => type.FullName == name);

        private static IEnumerable<Type> AllTypes() => AppDomain.CurrentDomain.GetAssemblies().SelectMany(assembly =>
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(type => type != null);
            }
        });
    }

    public static class GenText
    {
        public static bool NullOrEmpty(this string text) => string.IsNullOrEmpty(text);
    }

    public static class GenUI
    {
        public static Rect ContractedBy(this Rect rect, float margin) => new Rect(rect.x + margin, rect.y + margin, rect.width - 2f * margin, rect.height - 2f * margin);
    }

    /// <summary>Reads Languages/&lt;language&gt;/Keyed/*.xml of every loaded mod; an unknown key is returned as it is.</summary>
    public static class Translator
    {
        public static string language = "English";
        private static readonly Dictionary<string, string> keyed = new Dictionary<string, string>();

        public static void LoadKeyed(ModContentPack content)
        {
            string folder = Path.Combine(content.RootDir, "Languages", language, "Keyed");
            foreach (string file in Directory.Exists(folder) ? Directory.GetFiles(folder, "*.xml") : new string[0])
            {
                foreach (XElement element in XDocument.Load(file).Root.Elements())
                {
                    keyed[element.Name.LocalName] = element.Value;
                }
            }
        }

        public static string Translate(this string key, params object[] args)
        {
            string text = keyed.TryGetValue(key, out string value) ? value : key;
            for (int i = 0; i < args.Length; i++)
            {
                text = text.Replace("{" + i + "}", Convert.ToString(args[i]));
            }

            return text;
        }
    }

    public class ModContentPack
    {
        public readonly string RootDir;
        public readonly string PackageId;
        public readonly string Name;
        public readonly List<Assembly> assemblies = new List<Assembly>();

        public ModContentPack(string rootDir)
        {
            RootDir = rootDir;
            XElement about = XDocument.Load(Path.Combine(rootDir, "About", "About.xml")).Root;
            PackageId = about.Element("packageId")?.Value;
            Name = about.Element("name")?.Value;
        }
    }

    public abstract class Mod
    {
        protected Mod(ModContentPack content) => Content = content;

        public ModContentPack Content { get; }
    }

    /// <summary>Loads a mod folder the way the game does: its assemblies, its keyed texts, then one instance of each Mod subclass.</summary>
    public static class LoadedModManager
    {
        public static readonly List<ModContentPack> RunningMods = new List<ModContentPack>();
        public static readonly List<Mod> ModHandles = new List<Mod>();

        static LoadedModManager()
        {
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) => RunningMods.SelectMany(mod => mod.assemblies).FirstOrDefault(assembly => assembly.FullName == args.Name);
        }

        public static ModContentPack LoadMod(string rootDir)
        {
            ModContentPack content = new ModContentPack(rootDir);
            RunningMods.Add(content);
            foreach (string file in Directory.GetFiles(Path.Combine(rootDir, "Assemblies"), "*.dll"))
            {
                content.assemblies.Add(Assembly.LoadFrom(file));
            }

            Translator.LoadKeyed(content);
            foreach (Type type in content.assemblies.SelectMany(assembly => assembly.GetTypes()).Where(type => type.IsSubclassOf(typeof(Mod)) && !type.IsAbstract))
            {
                ModHandles.Add((Mod)Activator.CreateInstance(type, content));
            }

            return content;
        }
    }
}

namespace Verse.AI
{
    public class Job
    {
        public JobDef def;
        public LocalTargetInfo targetA;
        public LocalTargetInfo targetB;
        public int count = -1;
    }
}
