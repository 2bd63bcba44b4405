/*
 * These tests check the rules the repair keeps: which chargers and pawns qualify, that regrowth
 * obeys its switch, clamping of saved values, defaults when no settings exist, and how a throwing
 * container is handled. Each one builds its state through Host. Only the defaults test skips
 * Host.Load.
 */
using MechChargersRepairMechs;
using RimWorld;
using Verse;
using Xunit;

public class RuleTests
{
    [Fact]
    public void OnlySpawnedChargersThatAreNotUnpoweredRepair()
    {
        Host.Load();
        Building_MechCharger unpowered = Host.Charger(new CompPowerTrader { PowerOn = false });
        Building_MechCharger unspawned = Host.Charger();
        unspawned.Spawned = false;
        Building_MechCharger withoutPowerComp = Host.Charger(new CompThingContainer());

        foreach (Building_MechCharger charger in new[] { unpowered, unspawned, withoutPowerComp })
        {
            Pawn mech = Host.Mech(5f);
            charger.StartCharging(mech);
            Host.Tick(charger, 250);
            // A charger with no power comp at all still repairs, 5 to 4. A charger with power off,
            // or one not spawned, leaves the injury at 5.
            Assert.Equal(charger == withoutPowerComp ? 4f : 5f, Host.Injuries(mech).Single());
        }
    }

    [Fact]
    public void RegrowthSwitchedOffRestoresNothing()
    {
        Host.Load("<restoreMissingParts>False</restoreMissingParts>");
        Building_MechCharger charger = Host.Charger();
        Pawn mech = Host.Mech();
        mech.health.hediffSet.hediffs.Add(new Hediff_MissingPart { pawn = mech, Part = new BodyPartRecord() });
        charger.StartCharging(mech);

        Host.Tick(charger, 2500);

        Assert.Single(mech.health.hediffSet.hediffs);
    }

    [Fact]
    public void NonMechanoidDeadOrDestroyedPawnsAreNotChargedAndTheDeadArePruned()
    {
        Host.Load();
        Building_MechCharger charger = Host.Charger();
        charger.StartCharging(new Pawn());
        charger.StartCharging(new Pawn { RaceProps = { IsMechanoid = true }, Dead = true });
        charger.StartCharging(new Pawn { RaceProps = { IsMechanoid = true }, Destroyed = true });
        // Non-mechanoids, dead mechs and destroyed mechs are never registered.
        Assert.Empty(MechChargerRepairUtility.GetChargingMechs(charger));

        Pawn mech = Host.Mech();
        charger.StartCharging(mech);
        mech.Dead = true;
        // A mech that dies after registering is dropped when the list is read.
        Assert.Empty(MechChargerRepairUtility.GetChargingMechs(charger));
        mech.Dead = false;
        // After it comes back to life it is still missing. This shows the dead mech was removed
        // from the registry, not just filtered out while dead.
        Assert.Empty(MechChargerRepairUtility.GetChargingMechs(charger));
    }

    [Fact]
    public void SavedRateOutsideTheSliderRangeIsClamped()
    {
        Host.Load("<repairHpPerHour>80</repairHpPerHour>");

        // The saved 80 is above the slider's top of 50, so the getter gives 50.
        Assert.Equal(50f, MechChargersRepairMechsModClass.GetRepairHpPerHour());
    }

    [Fact]
    public void GettersGiveDefaultsBeforeTheModExists()
    {
        // This stands for the time before the mod is constructed. The static stays null
        // afterwards, but every other test reloads through Host.Load.
        MechChargersRepairMechsModClass.settings = null;

        Assert.Equal(10f, MechChargersRepairMechsModClass.GetRepairHpPerHour());
        Assert.True(MechChargersRepairMechsModClass.ShouldRestoreMissingParts());
    }

    private class BrokenContainer : CompThingContainer
    {
        /// <summary>
        /// Reading this container always throws, so only the registry can supply mechs.
        /// </summary>
        public override ThingOwner GetDirectlyHeldThings() => throw new InvalidOperationException("broken");
    }

    [Fact]
    public void ContainerThatThrowsIsLoggedOnceAndRegistryMechsStillComeBack()
    {
        Host.Load();
        Building_MechCharger charger = Host.Charger(new BrokenContainer());
        Pawn mech = Host.Mech();
        charger.StartCharging(mech);

        Assert.Equal(new[] { mech }, MechChargerRepairUtility.GetChargingMechs(charger));
        Assert.Equal(new[] { mech }, MechChargerRepairUtility.GetChargingMechs(charger));
        // The error appears once across two reads, and once across the whole shared log, because
        // ErrorOnce logs a given key only one time.
        Assert.Single(Host.Output.ToString().Split('\n'), logLine => logLine.Contains("Failed to read mech charger container"));
    }
}
