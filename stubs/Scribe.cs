// Stand-in of the game's save system: an XML save file holding the game's and each map's
// components, written and read back through the same Look calls the game's code makes. Things,
// zones and maps themselves are not saved; they stay in memory, so their load IDs stay valid.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Verse
{
    public interface IExposable
    {
        void ExposeData();
    }

    public enum LoadSaveMode { Inactive, Saving, LoadingVars, PostLoadInit }

    public enum LookMode { Value, Deep, Def }

    public static class Scribe
    {
        public static LoadSaveMode mode = LoadSaveMode.Inactive;
        internal static XElement curNode;

        public static void SaveGame(string path)
        {
            XElement root = new XElement("savegame");
            Run(LoadSaveMode.Saving, root);
            root.Save(path);
        }

        /// <summary>Loads the components of the current game and its maps, then runs FinalizeInit and LoadedGame as the game does.</summary>
        public static void LoadGame(string path)
        {
            XElement root = XDocument.Load(path).Root;
            Run(LoadSaveMode.LoadingVars, root);
            // Goes straight from LoadingVars to PostLoadInit; the game runs a ResolvingCrossRefs
            // pass between them.
            Run(LoadSaveMode.PostLoadInit, root);
            Game game = Current.Game;
            // Components of mods added since the save was made are created new.
            game.components = Fill(game.components, GenTypes.CreateAll<GameComponent>(game));
            game.Maps.ForEach(map => map.components = Fill(map.components, GenTypes.CreateAll<MapComponent>(map)));
            game.FinalizeInit();
            game.components.ForEach(component => component.LoadedGame());
        }

        private static List<T> Fill<T>(List<T> loaded, List<T> fresh)
        {
            List<T> components = loaded ?? new List<T>();
            components.AddRange(fresh.Where(c => !components.Any(e => e.GetType() == c.GetType())));
            return components;
        }

        private static void Run(LoadSaveMode newMode, XElement root)
        {
            mode = newMode;
            curNode = root;
            Game game = Current.Game;
            Scribe_Collections.Look(ref game.components, "gameComponents", LookMode.Deep, game);
            for (int i = 0; i < game.Maps.Count; i++)
            {
                Map map = game.Maps[i];
                Scribe_Collections.Look(ref map.components, "mapComponents" + i, LookMode.Deep, map);
            }

            mode = LoadSaveMode.Inactive;
        }

        internal static void Expose(IExposable target, XElement node)
        {
            XElement parent = curNode;
            curNode = node;
            target.ExposeData();
            curNode = parent;
        }

        internal static XElement SaveDeep(string label, IExposable target)
        {
            XElement node = new XElement(label, new XAttribute("Class", target.GetType().FullName));
            Expose(target, node);
            return node;
        }

        internal static T LoadDeep<T>(XElement node, object[] ctorArgs)
        {
            string className = node.Attribute("Class")?.Value;
            Type type = className == null ? typeof(T) : GenTypes.GetTypeInAnyAssembly(className);
            T target = (T)Activator.CreateInstance(type, ctorArgs);
            Expose((IExposable)target, node);
            return target;
        }

        internal static string ToText(object value) => Convert.ToString(value, CultureInfo.InvariantCulture);

        internal static object FromText(string text, Type type) => type.IsEnum ? Enum.Parse(type, text) : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);

        internal static object DefNamed(Type type, string defName) => typeof(DefDatabase<>).MakeGenericType(type).GetMethod("GetNamedSilentFail").Invoke(null, new object[] { defName });
    }

    public static class Scribe_Values
    {
        public static void Look<T>(ref T value, string label, T defaultValue = default)
        {
            if (Scribe.mode == LoadSaveMode.Saving && !Equals(value, defaultValue))
            {
                Scribe.curNode.Add(new XElement(label, Scribe.ToText(value)));
            }
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                XElement node = Scribe.curNode.Element(label);
                value = node == null ? defaultValue : (T)Scribe.FromText(node.Value, typeof(T));
            }
        }
    }

    public static class Scribe_Defs
    {
        public static void Look<T>(ref T value, string label) where T : Def
        {
            if (Scribe.mode == LoadSaveMode.Saving && value != null)
            {
                Scribe.curNode.Add(new XElement(label, value.defName));
            }
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                value = DefDatabase<T>.GetNamedSilentFail(Scribe.curNode.Element(label)?.Value);
            }
        }
    }

    public static class Scribe_Deep
    {
        public static void Look<T>(ref T target, string label, params object[] ctorArgs)
        {
            XElement node = Scribe.curNode.Element(label);
            if (Scribe.mode == LoadSaveMode.Saving && target != null)
            {
                Scribe.curNode.Add(Scribe.SaveDeep(label, (IExposable)target));
            }
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                target = node == null ? default : Scribe.LoadDeep<T>(node, ctorArgs);
            }
            else if (Scribe.mode == LoadSaveMode.PostLoadInit && target != null && node != null)
            {
                Scribe.Expose((IExposable)target, node);
            }
        }
    }

    public static class Scribe_Collections
    {
        public static void Look<T>(ref List<T> list, string label, LookMode lookMode, params object[] ctorArgs)
        {
            XElement node = Scribe.curNode.Element(label);
            if (Scribe.mode == LoadSaveMode.Saving && list != null)
            {
                node = new XElement(label);
                foreach (T item in list)
                {
                    node.Add(item == null ? new XElement("li", new XAttribute("IsNull", "True"))
                        : lookMode == LookMode.Deep ? Scribe.SaveDeep("li", (IExposable)item)
                        : new XElement("li", lookMode == LookMode.Def ? ((Def)(object)item).defName : Scribe.ToText(item)));
                }

                Scribe.curNode.Add(node);
            }
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                list = node?.Elements("li").Select(li => li.Attribute("IsNull") != null ? default
                    : lookMode == LookMode.Deep ? Scribe.LoadDeep<T>(li, ctorArgs)
                    : lookMode == LookMode.Def ? (T)Scribe.DefNamed(typeof(T), li.Value)
                    : (T)Scribe.FromText(li.Value, typeof(T))).ToList();
            }
            else if (Scribe.mode == LoadSaveMode.PostLoadInit && lookMode == LookMode.Deep && list != null && node != null)
            {
                List<XElement> items = node.Elements("li").ToList();
                for (int i = 0; i < list.Count && i < items.Count; i++)
                {
                    if (list[i] != null)
                    {
                        Scribe.Expose((IExposable)list[i], items[i]);
                    }
                }
            }
        }
    }
}
