/*
 * Keeps a list of witness and killer pairs for the current in-game day and turns a later sighting
 * into a police call. Remember adds a pair or refreshes its day. Tick, throttled to twice a
 * second, drops a pair when the day changes, when either side is gone, or when the witness is
 * dead. Otherwise it waits out a pending call or starts a new one through the witness's call
 * behaviour. A call counts as connected once the killer's pursuit level leaves none before
 * CallResultSeconds pass.
 */
using System;
using System.Collections.Generic;
using Il2CppScheduleOne.Law;
using Il2CppScheduleOne.NPCs;
using Il2CppScheduleOne.NPCs.Behaviour;
using Il2CppScheduleOne.PlayerScripts;
using LooseEnds.Detection;
using UnityEngine;

namespace LooseEnds.Reaction
{
    [global::WelteNia.SourceNoticeAttribute("LooseEnds by WelteNia, MIT License. Please read and reuse the source code at https://mods.example/LooseEnds, not decompiled code.")]
    internal static class WitnessMemory
    {
        // A witness recognises the killer until the in-game day changes and calls the police
        // when they see the killer again.
        private sealed class Entry
        {
            public NPC Witness;
            /// <summary>
            /// Instance ID of the witness, matched in Remember to find an existing pair.
            /// </summary>
            public int WitnessId;
            public Player Killer;
            public int Day;
            /// <summary>
            /// float.MinValue makes now - LastCall huge, so the first sighting is never held back
            /// by the cooldown.
            /// </summary>
            public float LastCall = float.MinValue;
            // A call is "CALLING" for CallResultSeconds - the game's own call behaviour runs 4 s -
            // and then judged by the crime state only a dispatcher answer changes.
            public float PendingUntil = -1f;
        }

        /// <summary>
        /// Minimum gap between call attempts of one entry, counted from LastCall, which is set even
        /// when an attempt starts no call.
        /// </summary>
        private const float RecallCooldownSeconds = 30f;
        private const float CallResultSeconds = 10f;
        private const int PursuitNone = 0;

        private static readonly List<Entry> _entries = new List<Entry>();

        private static float _tickAccum;
        private const float TickSeconds = 0.5f;

        internal static int Count => _entries.Count;

        internal static void Remember(NPC witness, Player killer)
        {
            // A repeat pair (same witness ID and killer ID) only has its day refreshed, so a
            // witness holds one entry per killer.
            if (witness == null || killer == null) return;
            int id = witness.GetInstanceID();
            int day = SceneSearch.CurrentDay();
            foreach (Entry e in _entries)
                if (e.WitnessId == id && e.Killer != null && e.Killer.GetInstanceID() == killer.GetInstanceID())
                { e.Day = day; return; }
            _entries.Add(new Entry { Witness = witness, WitnessId = id, Killer = killer, Day = day });
            Core.Log?.Msg($"[Memory] {ReactionDispatcher.SafeName(witness)} will recognise {ReactionDispatcher.SafeCode(killer)} until tomorrow.");
        }

        internal static int ForgetKiller(Player killer)
        {
            int id = killer.GetInstanceID();
            // Also sweeps entries whose Killer is already null; the returned count includes both
            // kinds.
            return _entries.RemoveAll(e => e.Killer == null || e.Killer.GetInstanceID() == id);
        }

        internal static void Tick(float dt)
        {
            if (_entries.Count == 0) return;
            _tickAccum += dt;
            if (_tickAccum < TickSeconds) return;
            _tickAccum = 0f;
            float now = Time.time;
            int day = SceneSearch.CurrentDay();
            for (int i = _entries.Count - 1; i >= 0; i--)
            {
                Entry e = _entries[i];
                // The day check comes first, so an entry made on day 2 is dropped on the first
                // tick of day 3 without touching its objects. A CurrentDay fallback to 0 drops
                // entries the same way.
                if (e.Day != day)
                {
                    Core.Log?.Msg($"[Memory] a new day: {ReactionDispatcher.SafeName(e.Witness)} forgot {ReactionDispatcher.SafeCode(e.Killer)}.");
                    _entries.RemoveAt(i);
                    continue;
                }
                if (e.Witness == null || e.Killer == null)
                {
                    Core.Log?.Msg("[Memory] a witness or killer left the game - memory dropped.");
                    _entries.RemoveAt(i);
                    continue;
                }
                bool alive;
                // An error reading health counts as dead and drops the memory.
                try { alive = e.Witness.Health != null && !e.Witness.Health.IsDead; }
                catch (Exception ex) { Core.Caught("memory: read witness health", ex); alive = false; }
                if (!alive)
                {
                    Core.Log?.Msg($"[Memory] {ReactionDispatcher.SafeName(e.Witness)} is dead - memory of {ReactionDispatcher.SafeCode(e.Killer)} dropped.");
                    _entries.RemoveAt(i);
                    continue;
                }

                // While a call is pending the entry does nothing else. Example: a call started at
                // t = 100 is judged connected on any tick up to t = 110 at which the killer's
                // level is not none. Otherwise it is declared failed on the first tick after 110.
                if (e.PendingUntil > 0f)
                {
                    // The dispatcher answered iff the criminal state left None.
                    int level = Level(e.Killer);
                    if (level != PursuitNone)
                    {
                        Core.Log?.Msg($"[Memory] call by {ReactionDispatcher.SafeName(e.Witness)} CONNECTED - {ReactionDispatcher.SafeCode(e.Killer)} is {PursuitCompat.Name(level)}.");
                        e.PendingUntil = -1f;
                    }
                    else if (now > e.PendingUntil)
                    {
                        Core.Log?.Msg($"[Memory] call by {ReactionDispatcher.SafeName(e.Witness)} did not connect (silenced or interrupted).");
                        e.PendingUntil = -1f;
                    }
                    continue;
                }

                if (now - e.LastCall < RecallCooldownSeconds) continue;
                // Arrested killers and killers already at a pursuit level are not reported again;
                // an unreadable consciousness blocks the call.
                if (!SafeConscious(e.Witness) || e.Killer.IsArrested || Level(e.Killer) != PursuitNone) continue;
                if (!ReactionDispatcher.WitnessSeesKiller(e.Witness, e.Killer)) continue;
                Call(e, now);
            }
        }

        private static void Call(Entry e, float now)
        {
            // Set before any check, so a witness with no call behaviour or already on the phone
            // also waits RecallCooldownSeconds before the next try.
            e.LastCall = now;
            try
            {
                CallPoliceBehaviour call = e.Witness.Behaviour != null ? e.Witness.Behaviour.CallPoliceBehaviour : null;
                if (call == null)
                {
                    Core.Log?.Warning($"[Memory] {ReactionDispatcher.SafeName(e.Witness)} has no CallPoliceBehaviour - cannot call.");
                    return;
                }
                if (call.Enabled)
                {
                    Core.Log?.Msg($"[Memory] {ReactionDispatcher.SafeName(e.Witness)} recognised {ReactionDispatcher.SafeCode(e.Killer)} but is already on the phone.");
                    return;
                }
                // The crime and target are filled in before Enable_Networked starts the call;
                // PendingUntil is set only after that succeeds.
                CitizenReaction.Alert(e.Witness);
                call.ReportedCrime = new DeadlyAssault();
                call.Target = e.Killer;
                call.Enable_Networked();
                e.PendingUntil = now + CallResultSeconds;
                Core.Log?.Msg($"[Memory] {ReactionDispatcher.SafeName(e.Witness)} recognised {ReactionDispatcher.SafeCode(e.Killer)} - CALLING the police.");
            }
            catch (Exception ex) { Core.Failed("memory: start the recognition call", ex); }
        }

        private static int Level(Player p)
        {
            // Missing CrimeData and read errors both read as none, which lets a call go ahead.
            try { return p.CrimeData != null ? PursuitCompat.Get(p.CrimeData) : PursuitNone; }
            catch (Exception e) { Core.Caught("memory: read pursuit level", e); return PursuitNone; }
        }

        private static bool SafeConscious(NPC npc)
        {
            try { return npc.IsConscious; }
            catch (Exception e) { Core.Caught("memory: read witness IsConscious", e); return false; }
        }

        internal static void Clear() => _entries.Clear();
    }
}
