// Stand-in for the game (its Verse namespace), not the game: only the members the mod and the
// start in example/ call, doing the work the mod relies on.
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using UnityEngine;

namespace Verse
{
    [AttributeUsage(AttributeTargets.Class)]
    public class StaticConstructorOnStartup : Attribute { }

    public static class StaticConstructorOnStartupUtility
    {
        /// <summary>Runs the static constructor of every marked class, as the game does after loading mods.</summary>
        public static void CallAll()
        {
            foreach (Type type in AppDomain.CurrentDomain.GetAssemblies().Where(assembly => !assembly.IsDynamic)
                .SelectMany(assembly => assembly.GetTypes()).Where(type => type.IsDefined(typeof(StaticConstructorOnStartup), false)))
            {
                RuntimeHelpers.RunClassConstructor(type.TypeHandle);
            }
        }
    }

    public static class Log
    {
        private static readonly HashSet<int> usedKeys = new HashSet<int>();

        public static void Message(string text) => Console.WriteLine(text);

        public static void ErrorOnce(string text, int key)
        {
            if (usedKeys.Add(key))
            {
                Console.WriteLine("Error: " + text);
            }
        }
    }

    public static class GenTicks
    {
        /// <summary>The game tick, advanced by the host.</summary>
        public static int TicksGame;
    }

    public class Thing
    {
        private static int nextId;
        public int thingIDNumber = nextId++;
        public bool Destroyed;
        public bool Spawned;

        public bool IsHashIntervalTick(int interval) => (GenTicks.TicksGame + thingIDNumber) % interval == 0;
    }

    public class ThingWithComps : Thing
    {
        public List<ThingComp> comps = new List<ThingComp>();

        public T TryGetComp<T>() where T : ThingComp => comps.OfType<T>().FirstOrDefault();
    }

    public class ThingComp { }

    public class ThingOwner : List<Thing> { }

    public interface IThingHolder
    {
        ThingOwner GetDirectlyHeldThings();
    }

    public class RaceProperties
    {
        public bool IsMechanoid;
    }

    public class Pawn : ThingWithComps
    {
        public bool Dead;
        public RaceProperties RaceProps = new RaceProperties();
        public Pawn_HealthTracker health = new Pawn_HealthTracker();
    }

    public class Pawn_HealthTracker
    {
        public HediffSet hediffSet = new HediffSet();

        public void RestorePart(BodyPartRecord part) => hediffSet.hediffs.RemoveAll(hediff => hediff is Hediff_MissingPart && hediff.Part == part);
    }

    public class HediffSet
    {
        public List<Hediff> hediffs = new List<Hediff>();
    }

    public class BodyPartRecord
    {
        public string Label;
    }

    public class Hediff
    {
        public Pawn pawn;
        public float Severity;
        public BodyPartRecord Part;
    }

    public class Hediff_Injury : Hediff
    {
        public void Heal(float amount)
        {
            Severity = Math.Max(0f, Severity - amount);

            if (Severity <= 0f)
            {
                pawn.health.hediffSet.hediffs.Remove(this);
            }
        }
    }

    public class Hediff_MissingPart : Hediff { }

    public class ModContentPack { }

    public abstract class Mod
    {
        protected Mod(ModContentPack content) { }

        /// <summary>Loads the settings from this mod's file in the config folder; keys it lacks keep their defaults.</summary>
        public T GetSettings<T>() where T : ModSettings, new()
        {
            // This stub builds and loads a new settings object on every call, while the game keeps
            // the first one on the Mod and returns it again.
            T settings = new T { fileName = "Mod_" + GetType().Name + "_" + typeof(T).Name + ".xml" };
            string path = Path.Combine(Scribe.ConfigFolder, settings.fileName);

            if (File.Exists(path))
            {
                Scribe.loading = XElement.Load(path);
                settings.ExposeData();
                Scribe.loading = null;
            }

            return settings;
        }

        public virtual string SettingsCategory() => "";

        public virtual void DoSettingsWindowContents(Rect inRect) { }
    }

    public abstract class ModSettings
    {
        internal string fileName;

        public virtual void ExposeData() { }

        public void Write()
        {
            Scribe.saving = new XElement("SettingsBlock");
            ExposeData();
            Directory.CreateDirectory(Scribe.ConfigFolder);
            Scribe.saving.Save(Path.Combine(Scribe.ConfigFolder, fileName));
            Scribe.saving = null;
        }
    }

    public static class Scribe
    {
        /// <summary>Where settings files live; a setting of the host.</summary>
        public static string ConfigFolder = Path.Combine(Directory.GetCurrentDirectory(), "Config");
        internal static XElement loading;
        internal static XElement saving;
    }

    public static class Scribe_Values
    {
        public static void Look<T>(ref T value, string label, T defaultValue = default)
        {
            if (Scribe.saving != null)
            {
                // Every value is written here, even one equal to defaultValue. The game leaves
                // such a value out of the file unless the save is forced.
                Scribe.saving.Add(new XElement(label, Convert.ToString(value, CultureInfo.InvariantCulture)));
            }
            else if (Scribe.loading != null)
            {
                XElement element = Scribe.loading.Element(label);
                value = element == null ? defaultValue : (T)Convert.ChangeType(element.Value, typeof(T), CultureInfo.InvariantCulture);
            }
        }
    }

    /// <summary>Draws each control as a text line and reads the player's input for it from standard input.</summary>
    public class Listing_Standard
    {
        public void Begin(Rect rect) => Console.WriteLine("----");

        public void End() => Console.WriteLine("----");

        public void Gap() => Console.WriteLine();

        public void Label(string label) => Console.WriteLine(label);

        /// <summary>A number sets the value within min..max; anything else keeps it.</summary>
        public float Slider(float value, float min, float max)
        {
            Console.WriteLine("[slider " + min + ".." + max + "] new value, or empty to keep " + value + ":");
            return float.TryParse(Console.ReadLine(), NumberStyles.Float, CultureInfo.InvariantCulture, out float input)
                ? Mathf.Clamp(input, min, max)
                : value;
        }

        public void CheckboxLabeled(string label, ref bool checkOn)
        {
            Console.WriteLine("[" + (checkOn ? "x" : " ") + "] " + label + " (y/n, empty keeps):");
            string answer = Console.ReadLine()?.Trim();

            if (answer == "y" || answer == "n")
            {
                checkOn = answer == "y";
            }
        }

        public bool ButtonText(string label)
        {
            Console.WriteLine("[" + label + "] press? (y/n):");
            return Console.ReadLine()?.Trim() == "y";
        }
    }
}
