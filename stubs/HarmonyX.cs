// Stand-in for HarmonyX's Harmony.CreateAndPatchAll(Assembly, string), which Lib.Harmony 2.4.3 lacks:
// a static extension that hands on to Lib.Harmony's PatchAll.
using System;
using System.Reflection;

namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        extension(Harmony)
        {
            public static Harmony CreateAndPatchAll(Assembly assembly, string harmonyInstanceId = null)
            {
                Harmony harmony = new Harmony(harmonyInstanceId ?? Guid.NewGuid().ToString());
                harmony.PatchAll(assembly);
                return harmony;
            }
        }
    }
}
