/*
 * Holds the player's repair rate and regrowth switch, saves and loads them through the game's
 * scribe system, and draws the settings page that edits them. The mod constructor stores the
 * single settings instance in a static field. The two static getters read that field for the
 * repair code, falling back to the defaults while it is still null.
 */
using Verse;
using UnityEngine;
using HarmonyLib;
using RimWorld;

namespace MechChargersRepairMechs
{
    public class MechChargersRepairMechsSettings : ModSettings
    {
        public float repairHpPerHour = 10f;
        public bool restoreMissingParts = true;

        /// <summary>
        /// The quoted names are the save keys. The third argument to each Look is the value loaded
        /// when a save lacks that key, and it matches the field initializers.
        /// </summary>
        public override void ExposeData()
        {
            base.ExposeData();
            Scribe_Values.Look(ref repairHpPerHour, "repairHpPerHour", 10f);
            Scribe_Values.Look(ref restoreMissingParts, "restoreMissingParts", true);
        }
    }

    public class MechChargersRepairMechsModClass : Mod
    {
        public static MechChargersRepairMechsSettings settings;

        public MechChargersRepairMechsModClass(ModContentPack content) : base(content)
        {
            settings = GetSettings<MechChargersRepairMechsSettings>();
        }

        public override string SettingsCategory()
        {
            return "Mech Chargers Repair Mechs";
        }

        public override void DoSettingsWindowContents(Rect inRect)
        {
            Listing_Standard listing = new Listing_Standard();
            listing.Begin(inRect);

            // Rounding before and after the slider keeps both the label and the stored value on
            // whole numbers, so a drag to 12.6 is saved as 13.
            settings.repairHpPerHour = Mathf.Round(settings.repairHpPerHour);
            listing.Label("Mechanoid injury repair speed: " + settings.repairHpPerHour.ToString("0") + " HP per in-game hour");
            settings.repairHpPerHour = listing.Slider(
                settings.repairHpPerHour,
                1f,
                50f
            );
            settings.repairHpPerHour = Mathf.Round(settings.repairHpPerHour);

            listing.Gap();
            listing.CheckboxLabeled(
                "Restore destroyed/missing parts while charging",
                ref settings.restoreMissingParts
            );

            listing.Gap();

            if (listing.ButtonText("Reset to default"))
            {
                settings.repairHpPerHour = 10f;
                settings.restoreMissingParts = true;
            }

            listing.End();
            settings.Write();
        }

        public static float GetRepairHpPerHour()
        {
            if (settings == null)
            {
                return 10f;
            }

            // Clamped again to the slider's 1 to 50 range, so a value edited into the config file
            // outside that range cannot reach the healing code.
            return Mathf.Clamp(settings.repairHpPerHour, 1f, 50f);
        }

        public static bool ShouldRestoreMissingParts()
        {
            if (settings == null)
            {
                return true;
            }

            return settings.restoreMissingParts;
        }
    }
}
