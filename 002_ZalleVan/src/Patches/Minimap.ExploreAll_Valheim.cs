using HarmonyLib;

namespace Patches;

[HarmonyPatch(typeof(Minimap), nameof(Minimap.ExploreAll))]
public class ExploreMapChecks
{
    // prefix that runs before the original method
    private static void Prefix(Minimap __instance)
    {
        // flag the map reveal unless the user is bypassed by both admin and mod
        var bypassflags = __instance != null &&
                          (!ZalleVan.ZalleVan.adminbypassedUser || !ZalleVan.ZalleVan.modbypassedUser);

        if (bypassflags)
            ZalleVan.ZalleVan.exploreAll = true;
    }

    // postfix that runs after the original method, same checks as the prefix
    private static void Postfix(Minimap __instance)
    {
        var bypassflags = __instance != null &&
                          (!ZalleVan.ZalleVan.adminbypassedUser || !ZalleVan.ZalleVan.modbypassedUser);

        if (bypassflags)
            ZalleVan.ZalleVan.exploreAll = true;
    }
}
