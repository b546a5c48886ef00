/*
 * Keeps a record for each body the health patches hand over. When a body appears, every conscious
 * NPC that sees the killer at that moment remembers them. Tick, throttled to twice a second, drops
 * a body that is gone or awake again, settles it once its killer is arrested, and lets the first
 * conscious bystander near an unreported body find it and report it.
 */
using System;
using System.Collections.Generic;
using Il2CppScheduleOne.NPCs;
using Il2CppScheduleOne.NPCs.Behaviour;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.Police;
using LooseEnds.Reaction;

namespace LooseEnds.Detection
{
    [global::WelteNia.SourceNoticeAttribute("LooseEnds by WelteNia, MIT License. Please read and reuse the source code at https://mods.example/LooseEnds, not decompiled code.")]
    internal static class CorpseTracker
    {
        private const float TickSeconds = 0.5f;
        // A bystander this close to an unreported body finds it.
        private const float FindRadius = 8f;

        private static readonly List<CorpseRecord> _records = new List<CorpseRecord>();
        private static float _tickAccum;

        internal static void OnNpcDied(NPC npc, Player killer)
        {
            int id = npc.GetInstanceID();
            // A knockout followed by the death is one body; the death's attacker wins if known.
            CorpseRecord rec = _records.Find(r => r.Npc != null && r.Npc.GetInstanceID() == id);
            if (rec != null)
            {
                if (killer != null) rec.Killer = killer;
                Core.Log?.Msg($"[Body] corpse={rec.Id}: {ReactionDispatcher.SafeName(npc)} is the same body, killer={ReactionDispatcher.SafeCode(rec.Killer)}.");
                return;
            }
            rec = new CorpseRecord { Npc = npc, Killer = killer, ScenePos = npc.transform.position };
            _records.Add(rec);
            Core.Log?.Msg($"[Body] corpse={rec.Id}: {ReactionDispatcher.SafeName(npc)} tracked, killer={ReactionDispatcher.SafeCode(killer)}.");
            if (killer == null) return;
            foreach (NPC witness in NPCManager.NPCRegistry.ToArray())
            {
                try
                {
                    if (witness == null || witness.GetInstanceID() == id || !witness.IsConscious) continue;
                    if (ReactionDispatcher.WitnessSeesKiller(witness, killer)) WitnessMemory.Remember(witness, killer);
                }
                catch (Exception e) { Core.Caught("body: ask a bystander about the killer", e); }
            }
        }

        internal static void Tick(float dt)
        {
            if (_records.Count == 0) return;
            _tickAccum += dt;
            if (_tickAccum < TickSeconds) return;
            _tickAccum = 0f;
            for (int i = _records.Count - 1; i >= 0; i--)
            {
                CorpseRecord rec = _records[i];
                try
                {
                    if (rec.Npc == null || rec.Npc.IsConscious)
                    {
                        _records.RemoveAt(i);
                        Core.Log?.Msg($"[Body] corpse={rec.Id}: the body is gone or awake again - no longer tracked.");
                        continue;
                    }
                    if (!rec.Settled && rec.Killer != null && rec.Killer.IsArrested)
                    {
                        rec.Settled = true;
                        int forgotten = WitnessMemory.ForgetKiller(rec.Killer);
                        Core.Log?.Msg($"[Body] corpse={rec.Id}: {ReactionDispatcher.SafeCode(rec.Killer)} was arrested - settled, {forgotten} memory(ies) dropped.");
                    }
                    if (rec.Reported) continue;
                    // A dragged body moves the scene with it.
                    rec.ScenePos = rec.Npc.transform.position;
                    NPC finder = FindFinder(rec);
                    if (finder != null) ReactionDispatcher.ReportScene(rec, finder);
                }
                catch (Exception e) { Core.Caught("body: check a tracked body", e); }
            }
        }

        // The first conscious, non-police NPC within FindRadius that is not already on the phone.
        private static NPC FindFinder(CorpseRecord rec)
        {
            float sq = FindRadius * FindRadius;
            foreach (NPC npc in NPCManager.NPCRegistry)
            {
                if (npc == null || !npc.IsConscious || npc.TryCast<PoliceOfficer>() != null) continue;
                if ((npc.transform.position - rec.ScenePos).sqrMagnitude > sq) continue;
                CallPoliceBehaviour call = npc.Behaviour != null ? npc.Behaviour.CallPoliceBehaviour : null;
                if (call != null && !call.Enabled) return npc;
            }
            return null;
        }

        internal static void Clear() => _records.Clear();
    }
}
