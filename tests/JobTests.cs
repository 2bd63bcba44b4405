/*
 * These tests drive the mod from start to end through Host: reading saved settings, patching the
 * charger, keeping track of charging mechs, healing and restoring parts over ticks, and the
 * settings page. Every test calls Host.Load first, which resets the static settings from a fresh
 * folder. They depend on the assembly-wide setting that turns off parallel runs, because the
 * settings, the game tick and the console are shared statics.
 */
using HarmonyLib;
using MechChargersRepairMechs;
using RimWorld;
using Verse;
using Xunit;

public class JobTests
{
    [Fact]
    public void ModLoadReadsSavedSettingsAndPatchesTheCharger()
    {
        Host.Load("<repairHpPerHour>20</repairHpPerHour><restoreMissingParts>False</restoreMissingParts>");

        Assert.Equal(20f, MechChargersRepairMechsModClass.GetRepairHpPerHour());
        Assert.False(MechChargersRepairMechsModClass.ShouldRestoreMissingParts());
        Assert.Contains("pelrevio.mechchargersrepairmechs", Harmony.GetPatchInfo(AccessTools.Method(typeof(Building_MechCharger), "Tick")).Owners);
        // Output is shared across tests, so this message could also have come from an earlier
        // load.
        Assert.Contains("[Mech Chargers Repair Mechs] Loaded successfully.", Host.Output.ToString());
    }

    [Fact]
    public void ChargingRegistersTheMechAndMergesTheContainer()
    {
        Host.Load();
        Building_MechCharger charger = Host.Charger();
        Pawn charged = Host.Mech();
        Pawn stored = Host.Mech();

        charger.StartCharging(charged);
        charger.Container.innerContainer.AddRange(new Thing[] { charged, stored });
        // The charged mech is both registered and stored, yet it appears only once. Registered
        // mechs come first, then stored ones not already listed.
        Assert.Equal(new[] { charged, stored }, MechChargerRepairUtility.GetChargingMechs(charger));

        charger.StopCharging();
        charger.Container.innerContainer.Clear();
        Assert.Empty(MechChargerRepairUtility.GetChargingMechs(charger));
    }

    [Fact]
    public void WorstInjuryHealsByATenthOfTheRateEvery250Ticks()
    {
        Host.Load();
        Building_MechCharger charger = Host.Charger();
        Pawn mech = Host.Mech(3f, 12f);
        charger.StartCharging(mech);

        // 250 consecutive ticks contain exactly one tick where (tick + id) is a multiple of 250,
        // whatever the mech's id. So exactly one repair step runs.
        Host.Tick(charger, 250);

        // At the default rate of 10, a tenth is 1. Only the worst injury heals, 12 to 11, and the
        // 3 stays as it is.
        Assert.Equal(new[] { 3f, 11f }, Host.Injuries(mech));
    }

    [Fact]
    public void OneMissingPartIsRestoredEvery2500Ticks()
    {
        Host.Load();
        Building_MechCharger charger = Host.Charger();
        Pawn mech = Host.Mech();
        BodyPartRecord leg = new BodyPartRecord();
        mech.health.hediffSet.hediffs.Add(new Hediff_MissingPart { pawn = mech, Part = new BodyPartRecord() });
        mech.health.hediffSet.hediffs.Add(new Hediff_MissingPart { pawn = mech, Part = leg });
        charger.StartCharging(mech);

        Host.Tick(charger, 2500);

        // The unnamed part, added first, is restored in the single 2500-tick step. The leg is
        // left.
        Assert.Equal(leg, Assert.Single(mech.health.hediffSet.hediffs).Part);
    }

    [Fact]
    public void SettingsPageRoundsTheSliderTogglesAndResets()
    {
        MechChargersRepairMechsModClass mod = Host.Load();
        Assert.Equal("Mech Chargers Repair Mechs", mod.SettingsCategory());

        // The answers go in page order: slider "12.6" is rounded to 13, the checkbox "n" turns
        // regrowth off, and the empty line leaves the reset button unpressed.
        Console.SetIn(new StringReader("12.6\nn\n\n"));
        mod.DoSettingsWindowContents(new UnityEngine.Rect());
        Assert.Equal(13f, MechChargersRepairMechsModClass.settings.repairHpPerHour);
        Assert.False(MechChargersRepairMechsModClass.settings.restoreMissingParts);
        // The page writes the file after the changes, using the invariant format.
        Assert.Contains("<repairHpPerHour>13</repairHpPerHour>", File.ReadAllText(Host.ConfigFile));

        // Two empty lines keep the slider and the checkbox. Then "y" presses reset, which brings
        // back the defaults 10 and true.
        Console.SetIn(new StringReader("\n\ny\n"));
        mod.DoSettingsWindowContents(new UnityEngine.Rect());
        Assert.Equal(10f, MechChargersRepairMechsModClass.settings.repairHpPerHour);
        Assert.True(MechChargersRepairMechsModClass.settings.restoreMissingParts);
    }

    [Fact]
    public void WrittenSettingsComeBackAndMissingKeysGiveDefaults()
    {
        Host.Load();
        MechChargersRepairMechsModClass.settings.repairHpPerHour = 30f;
        MechChargersRepairMechsModClass.settings.restoreMissingParts = false;
        MechChargersRepairMechsModClass.settings.Write();

        // The same folder is passed, so this load reads the file just written rather than starting
        // fresh.
        Host.Load(configFolder: Scribe.ConfigFolder);
        Assert.Equal(30f, MechChargersRepairMechsModClass.settings.repairHpPerHour);
        Assert.False(MechChargersRepairMechsModClass.settings.restoreMissingParts);

        // A new folder holds only the regrowth key, so the rate falls back to its default of 10.
        Host.Load("<restoreMissingParts>False</restoreMissingParts>");
        Assert.Equal(10f, MechChargersRepairMechsModClass.settings.repairHpPerHour);
    }
}
