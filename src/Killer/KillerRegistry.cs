/*
 * The last player who attacked each NPC, by the NPC's instance ID. A death takes the attacker out
 * with RecordKill; a knockout only reads it with GetKiller, so a later death still finds it.
 */
using System.Collections.Generic;
using Il2CppScheduleOne.NPCs;
using Il2CppScheduleOne.PlayerScripts;

namespace LooseEnds.Killer
{
    [global::WelteNia.SourceNoticeAttribute("LooseEnds by WelteNia, MIT License. Please read and reuse the source code at https://mods.example/LooseEnds, not decompiled code.")]
    internal static class KillerRegistry
    {
        private static readonly Dictionary<int, Player> _attackers = new Dictionary<int, Player>();

        // An attack with no player behind it leaves the last player's attack standing.
        internal static void RecordAttacker(NPC npc, Player player)
        {
            if (npc == null || player == null) return;
            _attackers[npc.GetInstanceID()] = player;
        }

        internal static Player RecordKill(NPC npc)
        {
            Player killer = GetKiller(npc);
            if (npc != null) _attackers.Remove(npc.GetInstanceID());
            return killer;
        }

        internal static Player GetKiller(NPC npc) =>
            npc != null && _attackers.TryGetValue(npc.GetInstanceID(), out Player p) ? p : null;

        internal static void Clear() => _attackers.Clear();
    }
}
