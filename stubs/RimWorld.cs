// Stand-in for the game (its RimWorld namespace), not the game: only the members the mod and the
// start in example/ call.
using System.Runtime.CompilerServices;
using Verse;

namespace RimWorld
{
    public class CompPowerTrader : ThingComp
    {
        public bool PowerOn;
    }

    public class CompThingContainer : ThingComp, IThingHolder
    {
        public ThingOwner innerContainer = new ThingOwner();

        public virtual ThingOwner GetDirectlyHeldThings() => innerContainer;
    }

    /// <summary>Its methods are kept from inlining, so Harmony's patches on them run on every call.</summary>
    public class Building_MechCharger : ThingWithComps
    {
        public CompThingContainer Container => TryGetComp<CompThingContainer>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StartCharging(Pawn mech) { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StopCharging() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Tick() { }
    }
}
