/*
 * Harmony postfixes feed the mod from the game's drag and health code. Starting and stopping a
 * drag pass the draggable to CorpseWeight, and each player attack is recorded against the NPC in
 * KillerRegistry. A confirmed death, or a knockout when enabled, passes the NPC and its attributed
 * player to CorpseTracker. Die and KnockOut read back the attacker the attack postfix stored. Each
 * postfix catches its own errors, so a failure is logged instead of escaping the game's method.
 */
using System;
using HarmonyLib;
using Il2CppScheduleOne.Dragging;
using Il2CppScheduleOne.NPCs;
using Il2CppScheduleOne.PlayerScripts;
using LooseEnds.Detection;
using LooseEnds.Killer;
using LooseEnds.Reaction;
using LooseEnds.Weight;

namespace LooseEnds.Patches
{
    // A dragged body gets its weight while it is carried; letting go restores it.
    [HarmonyPatch(typeof(Draggable), nameof(Draggable.StartDragging))]
    [global::WelteNia.SourceNoticeAttribute("LooseEnds by WelteNia, MIT License. Please read and reuse the source code at https://mods.example/LooseEnds, not decompiled code.")]
    internal static class Draggable_StartDragging_Patch
    {
        private static void Postfix(Draggable __instance)
        {
            try { CorpseWeight.OnStartDragging(__instance); }
            catch (Exception e) { Core.Failed("patch Draggable.StartDragging (body weight)", e); }
        }
    }
    [HarmonyPatch(typeof(Draggable), nameof(Draggable.StopDragging))]
    [global::WelteNia.SourceNoticeAttribute("LooseEnds by WelteNia, MIT License. Please read and reuse the source code at https://mods.example/LooseEnds, not decompiled code.")]
    internal static class Draggable_StopDragging_Patch
    {
        private static void Postfix(Draggable __instance)
        {
            try { CorpseWeight.OnStopDragging(__instance); }
            catch (Exception e) { Core.Failed("patch Draggable.StopDragging (restore body weight)", e); }
        }
    }

    [HarmonyPatch(typeof(NPCHealth), nameof(NPCHealth.NotifyAttackedByPlayer))]
    [global::WelteNia.SourceNoticeAttribute("LooseEnds by WelteNia, MIT License. Please read and reuse the source code at https://mods.example/LooseEnds, not decompiled code.")]
    internal static class NPCHealth_NotifyAttackedByPlayer_Patch
    {
        /// <summary>
        /// Stores the attacking player against the NPC so a later death or knockout can read it
        /// back.
        /// </summary>
        private static void Postfix(NPCHealth __instance, Player player)
        {
            try { KillerRegistry.RecordAttacker(__instance._npc, player); }
            catch (Exception e) { Core.Failed("patch NPCHealth.NotifyAttackedByPlayer (attacker attribution)", e); }
        }
    }

    // Every death of an NPC records its killer and starts tracking the body.
    [HarmonyPatch(typeof(NPCHealth), nameof(NPCHealth.Die))]
    [global::WelteNia.SourceNoticeAttribute("LooseEnds by WelteNia, MIT License. Please read and reuse the source code at https://mods.example/LooseEnds, not decompiled code.")]
    internal static class NPCHealth_Die_Patch
    {
        private static void Postfix(NPCHealth __instance)
        {
            try
            {
                NPC npc = __instance._npc;
                if (npc == null)
                {
                    Core.Log?.Warning("[Killer] NPCHealth.Die on a health component without an NPC - body not tracked.");
                    return;
                }
                // Checking IsDead after the call keeps a Die call that left the NPC alive from
                // creating a body.
                if (!__instance.IsDead) return;
                // Deaths call RecordKill while knockouts only call GetKiller; both hand the
                // returned player to CorpseTracker as the attacker.
                Player last = KillerRegistry.RecordKill(npc);
                CorpseTracker.OnNpcDied(npc, last);
                Core.Log?.Msg($"[Killer] {ReactionDispatcher.SafeName(npc)} died, killer={ReactionDispatcher.SafeCode(last)}.");
            }
            catch (Exception e) { Core.Failed("patch NPCHealth.Die (track the body)", e); }
        }
    }

    // With ReactToKnockedOut on, a knocked-out NPC is tracked as a body too, with the last
    // recorded attacker.
    [HarmonyPatch(typeof(NPCHealth), nameof(NPCHealth.KnockOut))]
    [global::WelteNia.SourceNoticeAttribute("LooseEnds by WelteNia, MIT License. Please read and reuse the source code at https://mods.example/LooseEnds, not decompiled code.")]
    internal static class NPCHealth_KnockOut_Patch
    {
        private static void Postfix(NPCHealth __instance)
        {
            try
            {
                // With the option off, knockouts are ignored entirely and never reach the NPC
                // checks.
                if (!Config.Preferences.ReactToKnockedOut) return;
                NPC npc = __instance._npc;
                // Only a health state that reads knocked out after the call creates a body.
                if (npc == null || !__instance.IsKnockedOut) return;
                Player last = KillerRegistry.GetKiller(npc);
                CorpseTracker.OnNpcDied(npc, last);
                Core.Log?.Msg($"[Killer] {ReactionDispatcher.SafeName(npc)} knocked out, attacker={ReactionDispatcher.SafeCode(last)}.");
            }
            catch (Exception e) { Core.Failed("patch NPCHealth.KnockOut (track the body)", e); }
        }
    }
}
