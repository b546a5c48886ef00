/*
 * Turns a found body into a police call and back. ReportScene marks the finder's call as being
 * about the scene only; the call patch asks SceneOnlyCall on each update and, when the call time is
 * up, EndSceneOnlyCall ends it before the game names anyone and hands the scene to SceneSearch.
 * SafeName, SafeCode and WitnessSeesKiller are the guarded reads the other classes share.
 */
using System;
using System.Collections.Generic;
using Il2CppScheduleOne.Law;
using Il2CppScheduleOne.NPCs;
using Il2CppScheduleOne.NPCs.Behaviour;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.Vision;
using LooseEnds.Detection;

namespace LooseEnds.Reaction
{
    [global::WelteNia.SourceNoticeAttribute("LooseEnds by WelteNia, MIT License. Please read and reuse the source code at https://mods.example/LooseEnds, not decompiled code.")]
    internal static class ReactionDispatcher
    {
        // Scene-only calls by the call behaviour's instance ID.
        private static readonly Dictionary<int, CorpseRecord> _sceneCalls = new Dictionary<int, CorpseRecord>();

        internal static string SafeName(NPC npc)
        {
            try { return npc != null ? npc.name : "<nobody>"; }
            catch (Exception e) { Core.Caught("dispatch: read an NPC's name", e); return "<unknown>"; }
        }

        internal static string SafeCode(Player player)
        {
            try { return player != null ? player.PlayerCode : "none"; }
            catch (Exception e) { Core.Caught("dispatch: read a player's code", e); return "<unknown>"; }
        }

        internal static bool WitnessSeesKiller(NPC witness, Player killer)
        {
            try
            {
                VisionCone cone = witness.Awareness != null ? witness.Awareness.VisionCone : null;
                return cone != null && cone.IsPlayerVisible(killer);
            }
            catch (Exception e) { Core.Caught("dispatch: ask a witness's vision cone", e); return false; }
        }

        internal static void ReportScene(CorpseRecord rec, NPC finder)
        {
            rec.Reported = true;
            try
            {
                CitizenReaction.Alert(finder);
                CallPoliceBehaviour call = finder.Behaviour.CallPoliceBehaviour;
                _sceneCalls[call.GetInstanceID()] = rec;
                call.ReportedCrime = new DeadlyAssault();
                call.Target = rec.Killer;
                call.Enable_Networked();
                Core.Log?.Msg($"[Report] corpse={rec.Id}: {SafeName(finder)} found the body and calls the police.");
            }
            catch (Exception e) { Core.Failed("dispatch: report the scene", e); }
        }

        internal static CorpseRecord SceneOnlyCall(CallPoliceBehaviour call) =>
            call != null && _sceneCalls.TryGetValue(call.GetInstanceID(), out CorpseRecord rec) ? rec : null;

        internal static void EndSceneOnlyCall(CorpseRecord rec, CallPoliceBehaviour call)
        {
            _sceneCalls.Remove(call.GetInstanceID());
            call.End_Networked();
            Core.Log?.Msg($"[Report] corpse={rec.Id}: {SafeName(call.Npc)} reported the scene - nobody is named.");
            SceneSearch.Start(rec, rec.ScenePos, SceneSearch.CountReport());
        }

        internal static void Clear() => _sceneCalls.Clear();
    }
}
