/*
 * Patches the mech charger so that, on its tick while it is spawned and not unpowered, each
 * mechanoid it is charging gets its worst injury healed and, if enabled, one missing part regrown.
 * Charging mechs are found in two ways. A static registry is filled when charging starts and
 * cleared when it stops, and the charger's container is also read directly. Both sources are
 * merged without duplicates on every tick. Healing runs on staggered tick intervals, so the
 * per-hour rate from the settings is spread across the hour.
 */
using HarmonyLib;
using RimWorld;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Verse;

namespace MechChargersRepairMechs
{
    /// <summary>
    /// Applies every [HarmonyPatch] class in this assembly once at game startup.
    /// </summary>
    [StaticConstructorOnStartup]
    public static class MechChargersRepairMechsStartup
    {
        static MechChargersRepairMechsStartup()
        {
            Harmony harmony = new Harmony("pelrevio.mechchargersrepairmechs");
            harmony.PatchAll();

            Log.Message("[Mech Chargers Repair Mechs] Loaded successfully.");
        }
    }

    public static class MechChargerRepairUtility
    {
        /// <summary>
        /// Maps each charger to the mechs seen entering it through StartCharging. Dead or destroyed
        /// pawns are pruned on read, and a charger's whole entry is dropped when charging stops or
        /// its set becomes empty.
        /// </summary>
        private static readonly Dictionary<Building_MechCharger, HashSet<Pawn>> knownChargingMechs =
            new Dictionary<Building_MechCharger, HashSet<Pawn>>();

        public static void RegisterChargingMech(Building_MechCharger charger, Pawn mech)
        {
            if (charger == null || mech == null)
            {
                return;
            }

            if (!IsValidMech(mech))
            {
                return;
            }

            // The first mech seen for a charger creates its set. Because the set is a HashSet,
            // registering the same pawn again does nothing.
            if (!knownChargingMechs.TryGetValue(charger, out HashSet<Pawn> mechs))
            {
                mechs = new HashSet<Pawn>();
                knownChargingMechs[charger] = mechs;
            }

            mechs.Add(mech);
        }

        public static void UnregisterChargingMechs(Building_MechCharger charger)
        {
            if (charger == null)
            {
                return;
            }

            if (knownChargingMechs.ContainsKey(charger))
            {
                knownChargingMechs.Remove(charger);
            }
        }

        /// <summary>
        /// Returns a fresh list on each call: registry mechs first, then container mechs not
        /// already added. A null charger yields an empty list, never null.
        /// </summary>
        public static List<Pawn> GetChargingMechs(Building_MechCharger charger)
        {
            List<Pawn> result = new List<Pawn>();
            HashSet<Pawn> added = new HashSet<Pawn>();

            if (charger == null)
            {
                return result;
            }

            AddKnownMechs(charger, result, added);
            AddMechsFromContainer(charger, result, added);

            return result;
        }

        private static void AddKnownMechs(Building_MechCharger charger, List<Pawn> result, HashSet<Pawn> added)
        {
            if (!knownChargingMechs.TryGetValue(charger, out HashSet<Pawn> mechs))
            {
                return;
            }

            // Iterates over a copy because invalid mechs are removed from the live set inside the
            // loop.
            foreach (Pawn mech in mechs.ToList())
            {
                if (IsValidMech(mech))
                {
                    AddUniquePawn(mech, result, added);
                }
                else
                {
                    mechs.Remove(mech);
                }
            }

            // Dropping an emptied set keeps the dictionary from holding chargers that have no live
            // mechs.
            if (mechs.Count == 0)
            {
                knownChargingMechs.Remove(charger);
            }
        }

        private static void AddMechsFromContainer(Building_MechCharger charger, List<Pawn> result, HashSet<Pawn> added)
        {
            try
            {
                CompThingContainer container = charger.Container;

                if (container == null)
                {
                    return;
                }

                ThingOwner innerContainer = null;

                // Tries the standard holder interface first. If that yields nothing, it reads a
                // field named innerContainer by reflection.
                if (container is IThingHolder thingHolder)
                {
                    innerContainer = thingHolder.GetDirectlyHeldThings();
                }

                if (innerContainer == null)
                {
                    FieldInfo innerContainerField = AccessTools.Field(container.GetType(), "innerContainer");

                    if (innerContainerField != null)
                    {
                        innerContainer = innerContainerField.GetValue(container) as ThingOwner;
                    }
                }

                if (innerContainer == null || innerContainer.Count <= 0)
                {
                    return;
                }

                foreach (Thing thing in innerContainer)
                {
                    if (!(thing is Pawn pawn))
                    {
                        continue;
                    }

                    if (!IsValidMech(pawn))
                    {
                        continue;
                    }

                    AddUniquePawn(pawn, result, added);
                }
            }
            catch (Exception ex)
            {
                // Any failure while reading the container is logged once under a fixed key. The
                // result keeps whatever the registry already supplied.
                Log.ErrorOnce("[Mech Chargers Repair Mechs] Failed to read mech charger container: " + ex, 918273645);
            }
        }

        private static void AddUniquePawn(Pawn pawn, List<Pawn> result, HashSet<Pawn> added)
        {
            if (pawn == null)
            {
                return;
            }

            if (added.Contains(pawn))
            {
                return;
            }

            added.Add(pawn);
            result.Add(pawn);
        }

        public static bool IsValidMech(Pawn pawn)
        {
            if (pawn == null)
            {
                return false;
            }

            if (pawn.Destroyed || pawn.Dead)
            {
                return false;
            }

            if (pawn.RaceProps == null || !pawn.RaceProps.IsMechanoid)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Picks the injury with the highest severity among those still above zero, so a severity
        /// 12 dent is healed before a severity 3 scratch. Returns null when no such injury exists.
        /// </summary>
        public static Hediff_Injury GetWorstRepairableInjury(Pawn mech)
        {
            if (mech == null || mech.health == null || mech.health.hediffSet == null)
            {
                return null;
            }

            return mech.health.hediffSet.hediffs
                .OfType<Hediff_Injury>()
                .Where(injury => injury != null && injury.Severity > 0f)
                .OrderByDescending(injury => injury.Severity)
                .FirstOrDefault();
        }

        /// <summary>
        /// Returns the first missing part in hediff-list order that has a body part, not the
        /// largest one.
        /// </summary>
        public static Hediff_MissingPart GetMissingPartToRestore(Pawn mech)
        {
            if (mech == null || mech.health == null || mech.health.hediffSet == null)
            {
                return null;
            }

            return mech.health.hediffSet.hediffs
                .OfType<Hediff_MissingPart>()
                .Where(missingPart => missingPart != null && missingPart.Part != null)
                .FirstOrDefault();
        }

        /// <summary>
        /// Returns true only when RestorePart ran without throwing. Exceptions are logged once and
        /// reported as false.
        /// </summary>
        public static bool RestoreMissingPart(Pawn mech, Hediff_MissingPart missingPart)
        {
            if (mech == null || missingPart == null || missingPart.Part == null)
            {
                return false;
            }

            try
            {
                mech.health.RestorePart(missingPart.Part);
                return true;
            }
            catch (Exception ex)
            {
                Log.ErrorOnce("[Mech Chargers Repair Mechs] Failed to restore missing mech part: " + ex, 37482911);
                return false;
            }
        }
    }

    [HarmonyPatch]
    public static class Patch_Building_MechCharger_StartCharging
    {
        private static MethodBase TargetMethod()
        {
            return AccessTools.Method(typeof(Building_MechCharger), "StartCharging");
        }

        /// <summary>
        /// Scans the patched method's arguments for the first valid mechanoid pawn and registers
        /// only that one with this charger, without relying on a fixed parameter position.
        /// </summary>
        public static void Postfix(Building_MechCharger __instance, object[] __args)
        {
            if (__instance == null || __args == null)
            {
                return;
            }

            for (int i = 0; i < __args.Length; i++)
            {
                if (!(__args[i] is Pawn mech))
                {
                    continue;
                }

                if (!MechChargerRepairUtility.IsValidMech(mech))
                {
                    continue;
                }

                MechChargerRepairUtility.RegisterChargingMech(__instance, mech);
                return;
            }
        }
    }

    [HarmonyPatch]
    public static class Patch_Building_MechCharger_StopCharging
    {
        private static MethodBase TargetMethod()
        {
            return AccessTools.Method(typeof(Building_MechCharger), "StopCharging");
        }

        /// <summary>
        /// Runs before the original, so the charger's registry entry is cleared as charging ends.
        /// The container read can still pick up any mech left inside.
        /// </summary>
        public static void Prefix(Building_MechCharger __instance)
        {
            MechChargerRepairUtility.UnregisterChargingMechs(__instance);
        }
    }

    [HarmonyPatch]
    public static class Patch_Building_MechCharger_Tick
    {
        /// <summary>
        /// Ticks between heal steps and between part restorations. Since 2500 ticks is one in-game
        /// hour, injuries get ten heal steps per hour and at most one part is restored per hour.
        /// </summary>
        private const int InjuryRepairIntervalTicks = 250;
        private const int MissingPartRepairIntervalTicks = 2500;

        private static MethodBase TargetMethod()
        {
            return AccessTools.Method(typeof(Building_MechCharger), "Tick");
        }

        public static void Postfix(Building_MechCharger __instance)
        {
            if (__instance == null || !__instance.Spawned)
            {
                return;
            }

            CompPowerTrader power = __instance.TryGetComp<CompPowerTrader>();

            // Chargers without a power component still repair. Only chargers that have one and are
            // unpowered skip.
            if (power != null && !power.PowerOn)
            {
                return;
            }

            List<Pawn> chargingMechs = MechChargerRepairUtility.GetChargingMechs(__instance);

            if (chargingMechs == null || chargingMechs.Count == 0)
            {
                return;
            }

            foreach (Pawn mech in chargingMechs)
            {
                if (!MechChargerRepairUtility.IsValidMech(mech))
                {
                    continue;
                }

                // Each mech gets at most one heal step and one part restoration per qualifying
                // tick.
                RepairInjury(__instance, mech);
                RestoreMissingPart(__instance, mech);
            }
        }

        private static void RepairInjury(Building_MechCharger charger, Pawn mech)
        {
            // IsHashIntervalTick offsets the interval by the charger's hash, so different chargers
            // heal on different ticks. All mechs in one charger share the same ticks.
            if (!charger.IsHashIntervalTick(InjuryRepairIntervalTicks))
            {
                return;
            }

            Hediff_Injury injury = MechChargerRepairUtility.GetWorstRepairableInjury(mech);

            if (injury == null)
            {
                return;
            }

            float hpPerHour = MechChargersRepairMechsModClass.GetRepairHpPerHour();
            // One tenth of the hourly rate per 250-tick step adds up to the full rate per hour. At
            // 10 HP per hour, each step heals 1 HP, and ten steps give 10.
            float healAmount = hpPerHour * 0.10f;

            // Always applied to the currently worst injury, so healing moves between wounds as
            // their severities change.
            injury.Heal(healAmount);
        }

        private static void RestoreMissingPart(Building_MechCharger charger, Pawn mech)
        {
            // Checked before the interval test, so a disabled switch skips regrowth entirely.
            if (!MechChargersRepairMechsModClass.ShouldRestoreMissingParts())
            {
                return;
            }

            if (!charger.IsHashIntervalTick(MissingPartRepairIntervalTicks))
            {
                return;
            }

            Hediff_MissingPart missingPart = MechChargerRepairUtility.GetMissingPartToRestore(mech);

            if (missingPart == null)
            {
                return;
            }

            MechChargerRepairUtility.RestoreMissingPart(mech, missingPart);
        }
    }
}
