/*
 * A player's pursuit level as the plain int SceneSearch and WitnessMemory compare: the game's level
 * in its own order, 0 none, 1 investigating, and so on.
 */
using Il2CppScheduleOne.PlayerScripts;

namespace LooseEnds.Reaction
{
    [global::WelteNia.SourceNoticeAttribute("LooseEnds by WelteNia, MIT License. Please read and reuse the source code at https://mods.example/LooseEnds, not decompiled code.")]
    internal static class PursuitCompat
    {
        internal static int Get(PlayerCrimeData data) => (int)data.CurrentPursuitLevel;

        internal static void Set(PlayerCrimeData data, int level) => data.SetPursuitLevel((PlayerCrimeData.EPursuitLevel)level);

        internal static string Name(int level) => ((PlayerCrimeData.EPursuitLevel)level).ToString();
    }
}
