/*
 * One item def and the total to keep of it, saved with 75 as default; active only with a def and a
 * positive count.
 */
using Verse;

namespace KeepStocked
{
    public sealed class KeepStockedEntry : IExposable
    {
        public ThingDef thingDef;
        public int targetCount = 75;

        public bool Active => thingDef != null && targetCount > 0;

        public void ExposeData()
        {
            Scribe_Defs.Look(ref thingDef, "thingDef");
            Scribe_Values.Look(ref targetCount, "targetCount", 75);
        }
    }
}
