/*
 * Mod entry point: applies every Harmony patch in the assembly under the package ID, then sets up
 * the multiplayer sync registration once.
 */
using HarmonyLib;
using Verse;

namespace KeepStocked
{
    public sealed class KeepStockedMod : Mod
    {
        public KeepStockedMod(ModContentPack content) : base(content)
        {
            new Harmony(PackageId).PatchAll();
            KeepStockedMultiplayerCompat.Initialize();
        }

        public const string PackageId = "examplemodder.keepstocked";
    }
}
