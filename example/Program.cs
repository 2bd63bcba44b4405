// The start: plays the game's part as host of the mod, through src/ and the stand-in in stubs/,
// and reads typed commands, one a line.
using System.Globalization;
using MechChargersRepairMechs;
using RimWorld;
using UnityEngine;
using Verse;

// The mod is constructed before the startup classes run. This is the same order Host.Load uses, so
// settings are read before anything marked for startup runs.
MechChargersRepairMechsModClass mod = new MechChargersRepairMechsModClass(new ModContentPack());
StaticConstructorOnStartupUtility.CallAll();

// Spawned is set because the tests show that an unspawned charger repairs nothing. With it unset,
// ticking would do nothing.
Building_MechCharger charger = new Building_MechCharger { Spawned = true };
// This comp is kept in a local so that the "power on|off" command can flip it later.
CompPowerTrader power = new CompPowerTrader { PowerOn = true };
charger.comps.Add(power);
charger.comps.Add(new CompThingContainer());
Dictionary<string, Pawn> pawns = new Dictionary<string, Pawn>();

string line;
while ((line = Console.ReadLine()) != null)
{
    // RemoveEmptyEntries turns an empty or all-space line into no words, so FirstOrDefault gives
    // null and the line is skipped quietly.
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    string argument = words.Length > 2 ? words[2] : null;
    // An unknown or missing name gives null here. The command's guard then fails, and the line
    // falls through to the default message.
    Pawn pawn = words.Length > 1 ? pawns.GetValueOrDefault(words[1]) : null;

    switch (words.FirstOrDefault())
    {
        case null:
            break;
        // Reusing a name replaces the pawn under that name. The old pawn stays wherever it was
        // registered or stored.
        case "mech" or "pawn" when words.Length > 1:
            pawns[words[1]] = new Pawn { RaceProps = { IsMechanoid = words[0] == "mech" } };
            break;
        // The invariant culture makes "2.5" parse the same on every machine. A non-number such as
        // "injure a x" falls through to the default case.
        case "injure" when pawn != null && float.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out float severity):
            pawn.health.hediffSet.hediffs.Add(new Hediff_Injury { pawn = pawn, Severity = severity });
            break;
        case "lose" when pawn != null && argument != null:
            // Each "lose" makes a new part record. So losing "leg" twice gives two separate
            // missing parts, and each is restored on its own.
            pawn.health.hediffSet.hediffs.Add(new Hediff_MissingPart { pawn = pawn, Part = new BodyPartRecord { Label = argument } });
            break;
        case "kill" when pawn != null:
            pawn.Dead = true;
            break;
        case "charge" when pawn != null:
            charger.StartCharging(pawn);
            break;
        case "store" when pawn != null:
            // This stores the pawn in the container without calling StartCharging. The tests show
            // the container's mechs are merged with the charging ones.
            charger.Container.innerContainer.Add(pawn);
            break;
        case "stop":
            charger.StopCharging();
            break;
        case "power" when words.Length > 1 && (words[1] == "on" || words[1] == "off"):
            power.PowerOn = words[1] == "on";
            break;
        case "tick" when words.Length > 1 && int.TryParse(words[1], out int count):
            for (int i = 0; i < count; i++)
            {
                // The game tick is advanced before each charger tick, because interval checks read
                // GenTicks.TicksGame. A count of zero or less runs no ticks but still prints the
                // tick.
                GenTicks.TicksGame++;
                charger.Tick();
            }
            Console.WriteLine("Game tick " + GenTicks.TicksGame);
            break;
        case "status":
            foreach (KeyValuePair<string, Pawn> entry in pawns)
            {
                // For example, "bot (mech): injury 11.0, missing leg", or "bot (mech, dead): "
                // when the pawn has no hediffs.
                Console.WriteLine(entry.Key + (entry.Value.RaceProps.IsMechanoid ? " (mech" : " (pawn") + (entry.Value.Dead ? ", dead): " : "): ")
                    + string.Join(", ", entry.Value.health.hediffSet.hediffs.Select(hediff => hediff is Hediff_MissingPart
                        ? "missing " + hediff.Part.Label
                        : "injury " + hediff.Severity.ToString("0.0", CultureInfo.InvariantCulture))));
            }
            break;
        case "settings":
            Console.WriteLine(mod.SettingsCategory());
            // The settings page reads its answers from the next input lines. Those lines are used
            // up as slider, checkbox and button answers, not as commands.
            mod.DoSettingsWindowContents(new Rect());
            break;
        default:
            Console.WriteLine("Unknown command or name: " + line);
            break;
    }
}
