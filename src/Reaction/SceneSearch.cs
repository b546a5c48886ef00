/*
 * Turns a reported body into a timed foot search around it. Start asks the nearest police station
 * for free officers, builds a ring of waypoints around the scene and hands them to a foot patrol.
 * When the station is busy, the report is queued and retried every few seconds instead. Tick
 * throttles itself to about four checks a second, retries queued reports, and moves each active
 * search from travelling to searching to ending. A search ends when its officers are gone, travel
 * or search time runs out, or an officer sees an unpursued living player near the body, who is
 * then pursued. End and Clear share the active list and release the patrol group and its waypoint
 * objects together.
 */
using System;
using System.Collections.Generic;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Law;
using Il2CppScheduleOne.Map;
using Il2CppScheduleOne.NPCs;
using Il2CppScheduleOne.NPCs.Behaviour;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.Police;
using Il2CppScheduleOne.Vision;
using LooseEnds.Detection;
using UnityEngine;
using UnityEngine.AI;

namespace LooseEnds.Reaction
{
    [global::WelteNia.SourceNoticeAttribute("LooseEnds by WelteNia, MIT License. Please read and reuse the source code at https://mods.example/LooseEnds, not decompiled code.")]
    internal static class SceneSearch
    {
        // An occurrence report, not a helicopter: up to three officers walk the station's own pool to
        // the scene and stay there for two minutes. Someone is wanted when a searching officer catches
        // sight of a player standing near the body.
        private const float SearchSeconds = 120f;
        /// <summary>
        /// Time from StartTime for any officer to come within ArriveRadius; past it the search ends
        /// unreached. ArriveRadius and SuspectRadius are compared as squared distances, 100 and
        /// 400.
        /// </summary>
        private const float TravelSeconds = 240f;
        private const float ArriveRadius = 10f;
        private const float SuspectRadius = 20f;
        /// <summary>
        /// Waypoints sit on a circle of this radius around the body; with WaypointCount 4 they land
        /// at 0, 90, 180 and 270 degrees, e.g. center + (6,0,0), then center + (0,0,6).
        /// </summary>
        private const float WaypointRadius = 6f;
        private const int WaypointCount = 4;
        /// <summary>
        /// Caps what CountReport returns, so the fourth and later reports of a day still ask for
        /// three officers.
        /// </summary>
        private const int MaxOfficers = 3;
        /// <summary>
        /// Tick does work only once accumulated frame time reaches this.
        /// </summary>
        private const float TickSeconds = 0.25f;
        // A body made before the station had a free officer is still on the desk seconds later.
        private const float WaitForOfficerSeconds = 120f;
        /// <summary>
        /// Gap between retries of a waiting report; within WaitForOfficerSeconds of 120 that allows
        /// about two dozen attempts before the report is dropped.
        /// </summary>
        private const float RetrySeconds = 5f;
        /// <summary>
        /// Compared with PursuitCompat.Get: 0 means the player is not pursued, 1 is the level
        /// Suspect sets.
        /// </summary>
        private const int PursuitNone = 0;
        private const int PursuitInvestigating = 1;

        /// <summary>
        /// One running search. ArriveTime stays -1 until an officer first comes within
        /// ArriveRadius, which switches Tick from the travel timeout to the search timeout; Root
        /// owns the waypoint objects and Group the patrol, and End releases both.
        /// </summary>
        private sealed class Search
        {
            public int CorpseId;
            public Player Killer;
            public Vector3 Center;
            public float StartTime;
            public float ArriveTime = -1f;
            public GameObject Root;
            public PatrolGroup Group;
            /// <summary>
            /// How many officers actually joined, which can be fewer than were requested.
            /// </summary>
            public int Officers;
        }

        // A report that arrived while every officer of the station was busy. It takes the next free
        // one instead of being dropped - a body is a fact, not a service the station can refuse.
        private sealed class Waiting
        {
            public CorpseRecord Rec;
            public Vector3 Center;
            public int Officers;
            /// <summary>
            /// Since fixes the start of the wait window; NextTry is pushed RetrySeconds ahead after
            /// each failed attempt.
            /// </summary>
            public float Since;
            public float NextTry;
        }

        private static readonly List<Search> _active = new List<Search>();
        private static readonly List<Waiting> _waiting = new List<Waiting>();
        /// <summary>
        /// Starts at int.MinValue so the first CountReport always sees a new day and resets the
        /// counter.
        /// </summary>
        private static int _reportsDay = int.MinValue;
        private static int _reportsToday;
        /// <summary>
        /// Frame time gathered since the last throttled tick.
        /// </summary>
        private static float _tickAccum;

        internal static int ActiveCount => _active.Count;
        internal static int WaitingCount => _waiting.Count;
        internal static int ReportsToday => _reportsToday;

        // 1 - 3 officers, one more for each occurrence report made today.
        internal static int CountReport()
        {
            // Example: the first report of a day gives 1, the second 2, the third and later 3. Any
            // change of day resets the count, including CurrentDay's fallback to 0 on a read
            // error.
            int day = CurrentDay();
            if (day != _reportsDay) { _reportsDay = day; _reportsToday = 0; }
            _reportsToday++;
            return Math.Min(MaxOfficers, _reportsToday);
        }

        // Sends up to `officers` to walk to the scene. A fully busy station makes the report wait
        // instead of being dropped.
        internal static void Start(CorpseRecord rec, Vector3 center, int officers)
        {
            // A report TryStart settles, by searching or by there being no law system or station,
            // is never queued. Only zero free officers or an empty patrol puts it on the waiting
            // list.
            if (TryStart(rec, center, officers)) return;
            float now = Time.time;
            _waiting.Add(new Waiting { Rec = rec, Center = center, Officers = officers, Since = now, NextTry = now + RetrySeconds });
            Core.Log?.Msg($"[Search] corpse={rec.Id}: every officer is busy - the report waits up to {WaitForOfficerSeconds:F0}s for one.");
        }

        // Free officers of the station closest to the point; -1 = unreadable.
        internal static int FreeOfficers(Vector3 point)
        {
            try
            {
                PoliceStation station = PoliceStation.GetClosestPoliceStation(point);
                // -1 means no station or no pool, which is distinct from 0, a busy station;
                // TryStart drops a report on the first and queues it on the second.
                return station == null || station.OfficerPool == null ? -1 : station.OfficerPool.Count;
            }
            catch (Exception e) { Core.Caught("search: read the station's officer pool", e); return -1; }
        }

        // True = the report is settled (searching, or nothing to do); false = no officer is free.
        private static bool TryStart(CorpseRecord rec, Vector3 center, int officers)
        {
            // Returning true here settles the report without a search, so it is not queued.
            if (!LawManager.InstanceExists)
            {
                Core.Log?.Warning($"[Search] corpse={rec.Id}: no LawManager in the scene - nobody searches the scene.");
                return true;
            }
            int free = FreeOfficers(center);
            if (free < 0)
            {
                Core.Log?.Warning($"[Search] corpse={rec.Id}: no police station in the scene - nobody searches the scene.");
                return true;
            }
            // Zero free officers is the only pre-check that sends the report to the waiting list.
            if (free == 0) return false;

            // Declared outside the try so the catch can destroy a half-built route.
            GameObject root = null;
            try
            {
                root = new GameObject($"LooseEnds_SceneSearch_{rec.Id}");
                root.transform.position = center;
                Il2CppReferenceArray<Transform> waypoints = new Il2CppReferenceArray<Transform>(WaypointCount);
                for (int i = 0; i < WaypointCount; i++)
                {
                    // Example: i = 1 gives angle π/2, so the offset is (0,0,1) × 6.
                    float angle = i * Mathf.PI * 2f / WaypointCount;
                    Vector3 p = center + new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * WaypointRadius;
                    // A loop that runs onto unwalkable ground is skipped by the patrol; pull it onto
                    // the navmesh, falling back to the body itself if nothing is close.
                    if (NavMesh.SamplePosition(p, out NavMeshHit hit, 4f, NavMesh.AllAreas)) p = hit.position;
                    else if (NavMesh.SamplePosition(center, out NavMeshHit hit2, 4f, NavMesh.AllAreas)) p = hit2.position;
                    // If both navmesh samples miss, the waypoint stays at the unsnapped point on
                    // the circle.
                    GameObject wp = new GameObject($"wp{i}");
                    // Parented to root so destroying root in End removes every waypoint; the world
                    // position is set after parenting.
                    wp.transform.SetParent(root.transform, false);
                    wp.transform.position = p;
                    waypoints[i] = wp.transform;
                }
                FootPatrolRoute route = root.AddComponent<FootPatrolRoute>();
                route.RouteName = $"Loose Ends scene {rec.Id}";
                route.Waypoints = waypoints;
                route.StartWaypointIndex = 0;

                // Asks for `officers` members; the group that comes back can hold fewer.
                PatrolGroup group = LawManager.Instance.StartFootpatrol(route, officers);
                // An empty group counts as busy: the route object is removed and false keeps the
                // report waiting.
                if (group == null || group.Members == null || group.Members.Count == 0)
                {
                    UnityEngine.Object.Destroy(root);
                    Core.Log?.Warning($"[Search] corpse={rec.Id}: the station had {free} free officer(s), but none joined the patrol.");
                    return false;
                }
                _active.Add(new Search
                {
                    CorpseId = rec.Id, Killer = rec.Killer, Center = center,
                    StartTime = Time.time, Root = root, Group = group, Officers = group.Members.Count
                });
                Core.Log?.Msg($"[Search] corpse={rec.Id}: {group.Members.Count} of {officers} officer(s) walk to the scene " +
                              $"({center.x:F1},{center.y:F1},{center.z:F1}) - nobody is wanted yet.");
                return true;
            }
            catch (Exception e)
            {
                // Any exception settles the report rather than retrying it, after removing
                // whatever route object was made.
                Core.Failed("search: send officers to the scene", e);
                if (root != null) UnityEngine.Object.Destroy(root);
                return true;
            }
        }

        /// <summary>
        /// Walks backward so RemoveAt keeps unvisited indexes valid. A settled record is dropped
        /// before any retry. Otherwise each due entry gets one TryStart, and a failure either
        /// reschedules it or drops it once WaitForOfficerSeconds have passed since it was queued.
        /// </summary>
        private static void TickWaiting(float now)
        {
            for (int i = _waiting.Count - 1; i >= 0; i--)
            {
                Waiting w = _waiting[i];
                if (w.Rec.Settled) { _waiting.RemoveAt(i); Core.Log?.Msg($"[Search] corpse={w.Rec.Id}: the waiting report was settled by an arrest."); continue; }
                if (now < w.NextTry) continue;
                if (TryStart(w.Rec, w.Center, w.Officers)) { _waiting.RemoveAt(i); continue; }
                if (now - w.Since >= WaitForOfficerSeconds)
                {
                    _waiting.RemoveAt(i);
                    Core.Log?.Warning($"[Search] corpse={w.Rec.Id}: no officer came free within {WaitForOfficerSeconds:F0}s - nobody searches the scene.");
                }
                else w.NextTry = now + RetrySeconds;
            }
        }

        /// <summary>
        /// Called with a frame delta; returns at once while nothing is active or waiting, leaving
        /// the accumulator untouched.
        /// </summary>
        internal static void Tick(float dt)
        {
            if (_active.Count == 0 && _waiting.Count == 0) return;
            _tickAccum += dt;
            if (_tickAccum < TickSeconds) return;
            // Reset to zero rather than reduced by TickSeconds, so leftover time is discarded;
            // with 0.1 s frames, checks fall every third frame, 0.3 s apart.
            _tickAccum = 0f;
            float now = Time.time;
            // Runs before the active loop, so a search TryStart creates here is checked in this
            // same pass.
            if (_waiting.Count > 0) TickWaiting(now);
            // Backward because End removes entry i from _active.
            for (int i = _active.Count - 1; i >= 0; i--)
            {
                Search s = _active[i];
                List<PoliceOfficer> officers = Officers(s);
                if (officers.Count == 0) { End(i, "every officer left the search"); continue; }

                // Before arrival only the travel timeout applies, after it only the search
                // timeout. The suspect check runs in both phases, so a player seen near the body
                // while officers are still walking also ends the search.
                if (s.ArriveTime < 0f)
                {
                    if (AnyWithin(officers, s.Center, ArriveRadius))
                    {
                        s.ArriveTime = now;
                        Core.Log?.Msg($"[Search] corpse={s.CorpseId}: officers reached the scene after {now - s.StartTime:F0}s, " +
                                      $"searching for {SearchSeconds:F0}s.");
                    }
                    else if (now - s.StartTime > TravelSeconds)
                    {
                        End(i, $"no officer reached the scene within {TravelSeconds:F0}s");
                        continue;
                    }
                }
                else if (now - s.ArriveTime > SearchSeconds) { End(i, "time is up, nobody seen near the body"); continue; }

                // End runs first and removes the entry, then Suspect works from the local s and
                // the officer that saw the player.
                if (TryFindSuspect(s, officers, out PoliceOfficer seeing, out Player suspect))
                {
                    End(i, ReactionDispatcher.SafeName(seeing) + " saw " + ReactionDispatcher.SafeCode(suspect) + " near the body");
                    Suspect(s, seeing, suspect);
                }
            }
        }

        /// <summary>
        /// Rebuilt each tick from the patrol group, keeping members that cast to PoliceOfficer and
        /// are conscious. An exception mid-loop returns the officers gathered so far, and an empty
        /// result ends the search.
        /// </summary>
        private static List<PoliceOfficer> Officers(Search s)
        {
            List<PoliceOfficer> result = new List<PoliceOfficer>();
            try
            {
                var members = s.Group.Members;
                for (int i = 0; i < members.Count; i++)
                {
                    NPC npc = members[i];
                    PoliceOfficer po = npc != null ? npc.TryCast<PoliceOfficer>() : null;
                    if (po != null && po.IsConscious) result.Add(po);
                }
            }
            catch (Exception e) { Core.Caught("search: read the patrol members", e); }
            return result;
        }

        private static bool AnyWithin(List<PoliceOfficer> officers, Vector3 center, float radius)
        {
            float sq = radius * radius;
            foreach (PoliceOfficer o in officers)
            {
                // Each officer has its own catch, so one unreadable position does not hide the
                // others.
                try { if ((o.transform.position - center).sqrMagnitude <= sq) return true; }
                catch (Exception e) { Core.Caught("search: read officer position", e); }
            }
            return false;
        }

        // A living, unpursued player near the body that one of the officers' vision cones sees right now.
        private static bool TryFindSuspect(Search s, List<PoliceOfficer> officers, out PoliceOfficer officer, out Player suspect)
        {
            officer = null;
            suspect = null;
            var list = Player.PlayerList;
            if (list == null) return false;
            // Per player, the cheap filters run first: arrested, not alive, already at any pursuit
            // level, or farther than SuspectRadius. Only after these are the officers' vision
            // cones asked. Players are tried in PlayerList order, and the first officer whose cone
            // sees one wins.
            float sq = SuspectRadius * SuspectRadius;
            for (int i = 0; i < list.Count; i++)
            {
                Player p = list[i];
                try
                {
                    if (p == null || p.IsArrested || p.Health == null || !p.Health.IsAlive) continue;
                    if (p.CrimeData == null || PursuitCompat.Get(p.CrimeData) != PursuitNone) continue;
                    if ((p.transform.position - s.Center).sqrMagnitude > sq) continue;
                    foreach (PoliceOfficer o in officers)
                    {
                        VisionCone cone = o.Awareness != null ? o.Awareness.VisionCone : null;
                        if (cone != null && cone.IsPlayerVisible(p)) { officer = o; suspect = p; return true; }
                    }
                }
                catch (Exception e) { Core.Caught("search: look for a suspect near the body", e); }
            }
            return false;
        }

        // Escalates the player at the scene. Only the killer is charged with the murder; anyone else
        // gets questioned, a crime report does not make an innocent player the wanted one.
        private static void Suspect(Search s, PoliceOfficer officer, Player suspect)
        {
            // Identity is compared by Unity instance ID; a null Killer means whoever is found is
            // only questioned.
            bool isKiller = s.Killer != null && s.Killer.GetInstanceID() == suspect.GetInstanceID();
            try
            {
                PlayerCrimeData data = suspect.CrimeData;
                data.RecordLastKnownPosition(true);
                // Setting Investigating also keeps this player out of later TryFindSuspect checks
                // and stops WitnessMemory calls, since both skip anyone whose level is not
                // PursuitNone.
                PursuitCompat.Set(data, PursuitInvestigating);
                if (isKiller) data.AddCrime(new DeadlyAssault(), 1);
                officer.BeginFootPursuit_Networked(suspect.PlayerCode, true);
                Core.Log?.Msg($"[Search] corpse={s.CorpseId}: {ReactionDispatcher.SafeCode(suspect)} is the suspect - " +
                              $"Investigating{(isKiller ? ", charged with the murder" : ", not the killer: questioned only")}.");
            }
            catch (Exception e) { Core.Failed("search: make the player near the body the suspect", e); }
        }

        /// <summary>
        /// Removes the entry first, then releases its resources. Each release has its own catch, so
        /// a failed disband still destroys the waypoints and the entry never lingers in _active.
        /// </summary>
        private static void End(int index, string reason)
        {
            Search s = _active[index];
            _active.RemoveAt(index);
            try { s.Group?.DisbandGroup(); }
            catch (Exception e) { Core.Caught("search: disband the patrol", e); }
            try { if (s.Root != null) UnityEngine.Object.Destroy(s.Root); }
            catch (Exception e) { Core.Caught("search: remove the waypoints", e); }
            Core.Log?.Msg($"[Search] corpse={s.CorpseId}: search over - {reason}.");
        }

        /// <summary>
        /// Active searches go through End so their patrols are disbanded; waiting reports are
        /// simply discarded. Resetting _reportsDay makes the next CountReport start again from one
        /// officer.
        /// </summary>
        internal static void Clear()
        {
            for (int i = _active.Count - 1; i >= 0; i--) End(i, "state reset");
            _waiting.Clear();
            _reportsDay = int.MinValue;
            _reportsToday = 0;
        }

        /// <summary>
        /// Returns 0 both when no TimeManager exists and on a read error; WitnessMemory uses the
        /// same value to tag and expire its entries.
        /// </summary>
        internal static int CurrentDay()
        {
            try { return NetworkSingleton<Il2CppScheduleOne.GameTime.TimeManager>.InstanceExists ? NetworkSingleton<Il2CppScheduleOne.GameTime.TimeManager>.Instance.ElapsedDays : 0; }
            catch (Exception e) { Core.Caught("search: read the in-game day", e); return 0; }
        }
    }
}
