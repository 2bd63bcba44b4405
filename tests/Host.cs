// Joins the mod as the game does, with the stand-in in stubs/ as the game: a config folder of
// the test's own, the Mod constructed, the startup classes run. The log is kept for the tests.
using MechChargersRepairMechs;
using RimWorld;
using Verse;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Sets up each test the way the game starts a mod, and builds chargers, mechs and ticks for the
/// tests.
/// </summary>
public static class Host
{
    /// <summary>
    /// All console output of every test is gathered here and never cleared. So a log assertion sees
    /// the output of earlier tests as well.
    /// </summary>
    public static readonly StringWriter Output = new StringWriter();

    /// <summary>
    /// Console output is redirected the first time any Host member is used, before any mod code can
    /// log.
    /// </summary>
    static Host() => Console.SetOut(Output);

    public static MechChargersRepairMechsModClass Load(string savedValues = null, string configFolder = null)
    {
        // A fresh temporary folder is used unless one is given, so each load starts without the
        // settings other tests wrote.
        Scribe.ConfigFolder = configFolder ?? Directory.CreateTempSubdirectory().FullName;

        if (savedValues != null)
        {
            // The raw values are wrapped in the same root element that ModSettings.Write produces.
            File.WriteAllText(ConfigFile, "<SettingsBlock>" + savedValues + "</SettingsBlock>");
        }

        MechChargersRepairMechsModClass mod = new MechChargersRepairMechsModClass(new ModContentPack());
        StaticConstructorOnStartupUtility.CallAll();
        return mod;
    }

    /// <summary>
    /// The name follows GetSettings: "Mod_", the Mod class name, "_", the settings class name, then
    /// ".xml".
    /// </summary>
    public static string ConfigFile => Path.Combine(Scribe.ConfigFolder, "Mod_MechChargersRepairMechsModClass_MechChargersRepairMechsSettings.xml");

    public static Building_MechCharger Charger(params ThingComp[] comps)
    {
        Building_MechCharger charger = new Building_MechCharger { Spawned = true };
        // With no comps given, the charger gets a powered power comp and an empty container.
        charger.comps.AddRange(comps.Length > 0 ? comps : new ThingComp[] { new CompPowerTrader { PowerOn = true }, new CompThingContainer() });
        return charger;
    }

    public static Pawn Mech(params float[] injuries)
    {
        Pawn mech = new Pawn { RaceProps = { IsMechanoid = true } };
        mech.health.hediffSet.hediffs.AddRange(injuries.Select(severity => new Hediff_Injury { pawn = mech, Severity = severity }));
        return mech;
    }

    public static void Tick(Building_MechCharger charger, int count)
    {
        for (int i = 0; i < count; i++)
        {
            // The tick is incremented before each charger tick, as the example host does.
            GenTicks.TicksGame++;
            charger.Tick();
        }
    }

    public static float[] Injuries(Pawn pawn) => pawn.health.hediffSet.hediffs.OfType<Hediff_Injury>().Select(injury => injury.Severity).ToArray();
}
