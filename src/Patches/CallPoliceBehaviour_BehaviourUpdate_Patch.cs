/*
 * Harmony prefix on the call-police behaviour's update that takes over calls ReactionDispatcher
 * marks as being about a scene. On each update of such a call, the caller turns toward the body
 * and the game's update keeps running. This continues until this frame would reach four seconds;
 * then ReactionDispatcher ends the call and the game's update is skipped for that frame.
 */
using System;
using HarmonyLib;
using Il2CppScheduleOne.NPCs.Behaviour;
using LooseEnds.Detection;
using LooseEnds.Reaction;
using UnityEngine;

namespace LooseEnds.Patches
{
    // A call about a scene only: while it runs the caller looks at the scene, and once the call
    // time is up the report is ended here instead of by the game's own update. Anything this code
    // does not recognise falls through to the original behaviour.
    [HarmonyPatch(typeof(CallPoliceBehaviour), "BehaviourUpdate")]
    [global::WelteNia.SourceNoticeAttribute("LooseEnds by WelteNia, MIT License. Please read and reuse the source code at https://mods.example/LooseEnds, not decompiled code.")]
    internal static class CallPoliceBehaviour_BehaviourUpdate_Patch
    {
        // Mirrors the game's 4 s call.
        private const float CallSeconds = 4f;

        // LookController.OverrideLookTarget priority of the caller's look at the scene.
        private const int LookPriority = 2;

        /// <summary>
        /// Returning true runs the game's update, false skips it; an error falls back to true.
        /// </summary>
        static bool Prefix(CallPoliceBehaviour __instance)
        {
            try
            {
                CorpseRecord rec = ReactionDispatcher.SceneOnlyCall(__instance);
                if (rec == null) return true; // genuine DeadlyAssault call - original path
                Il2CppScheduleOne.NPCs.NPC npc = __instance.Npc;
                if (npc != null && npc.Avatar != null && npc.Avatar.LookController != null)
                    npc.Avatar.LookController.OverrideLookTarget(
                        rec.ScenePos + Vector3.up * 0.3f, LookPriority, true);
                // Example: at 3.98 s with a 0.03 s frame the sum is 4.01, so the call is ended
                // here rather than left to complete in the game's update.
                if (__instance.currentCallTime + Time.deltaTime < CallSeconds) return true;
                ReactionDispatcher.EndSceneOnlyCall(rec, __instance);
                return false;
            }
            catch (Exception e)
            {
                Core.Failed("call patch: end a scene-only call before the game marks the killer", e);
                return true;
            }
        }
    }
}
