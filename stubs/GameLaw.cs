/*
 * Stand-in for the game's players and police, which no registry serves: players with their crime
 * data, crimes, police stations with their officer pools, and the law manager's foot patrols, whose
 * officers leave the pool and walk the route's waypoints in turn until the group is disbanded.
 * Only what the mod calls.
 */
using System.Collections.Generic;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Map;
using Il2CppScheduleOne.NPCs;
using Il2CppScheduleOne.Police;
using UnityEngine;

namespace Il2CppScheduleOne.PlayerScripts
{
    public class Player : Component
    {
        public static List<Player> PlayerList { get; } = new List<Player>();
        public string PlayerCode { get; set; }
        public bool IsArrested { get; set; }
        public PlayerHealth Health { get; } = new PlayerHealth();
        public PlayerCrimeData CrimeData { get; private set; }

        protected internal override void Awake()
        {
            CrimeData = new PlayerCrimeData(this);
            PlayerList.Add(this);
        }
    }

    public class PlayerHealth
    {
        public bool IsAlive { get; set; } = true;
    }

    public class PlayerCrimeData
    {
        public enum EPursuitLevel { None, Investigating, Arresting, NonLethal, Lethal }

        private readonly Player _player;
        public PlayerCrimeData(Player player) { _player = player; }
        public EPursuitLevel CurrentPursuitLevel { get; private set; }
        public List<Law.Crime> Crimes { get; } = new List<Law.Crime>();
        public Vector3? LastKnownPosition { get; private set; }

        public void SetPursuitLevel(EPursuitLevel level) => CurrentPursuitLevel = level;
        public void RecordLastKnownPosition(bool resetTimeSinceSighted) => LastKnownPosition = _player.transform.position;
        public void AddCrime(Law.Crime crime, int quantity = 1)
        {
            for (int i = 0; i < quantity; i++) Crimes.Add(crime);
        }
    }
}

namespace Il2CppScheduleOne.Law
{
    public class Crime { }

    public class DeadlyAssault : Crime { }

    public class LawManager : Singleton<LawManager>
    {
        internal readonly List<PatrolGroup> Patrols = new List<PatrolGroup>();

        // The station closest to the route's start gives up to requestedMembers free officers.
        public PatrolGroup StartFootpatrol(FootPatrolRoute route, int requestedMembers)
        {
            PatrolGroup group = new PatrolGroup(route);
            PoliceStation station = PoliceStation.GetClosestPoliceStation(route.Waypoints[route.StartWaypointIndex].position);
            while (station != null && group.Members.Count < requestedMembers && station.OfficerPool.Count > 0)
            {
                PoliceOfficer officer = station.OfficerPool[0];
                station.OfficerPool.RemoveAt(0);
                group.Members.Add(officer);
            }
            group.Station = station;
            Patrols.Add(group);
            return group;
        }
    }

    public class PatrolGroup
    {
        // Walking speed of a patrol, in metres per second.
        public const float Speed = 2f;
        private readonly FootPatrolRoute _route;
        private int _waypoint;
        internal PoliceStation Station;
        public List<NPC> Members { get; } = new List<NPC>();

        internal PatrolGroup(FootPatrolRoute route) { _route = route; _waypoint = route.StartWaypointIndex; }

        // Each conscious member walks toward the current waypoint; when all stand on it, the next one.
        internal void Walk(float dt)
        {
            if (_route == null || _route.Waypoints[_waypoint] == null) return;
            Vector3 target = _route.Waypoints[_waypoint].position;
            bool all = true;
            foreach (NPC m in Members)
            {
                if (m == null || !m.IsConscious) continue;
                m.transform.position = Vector3.MoveTowards(m.transform.position, target, Speed * dt);
                all &= (m.transform.position - target).sqrMagnitude < 0.01f;
            }
            if (all) _waypoint = (_waypoint + 1) % _route.Waypoints.Length;
        }

        // The officers go back to their station's pool.
        public void DisbandGroup()
        {
            foreach (NPC m in Members)
                if (m != null && Station != null) Station.OfficerPool.Add((PoliceOfficer)m);
            Members.Clear();
            if (LawManager.InstanceExists) LawManager.Instance.Patrols.Remove(this);
        }
    }
}

namespace Il2CppScheduleOne.Police
{
    public class PoliceOfficer : NPC
    {
        public PlayerScripts.Player PursuitTarget { get; private set; }
        public void BeginFootPursuit_Networked(string playerCode, bool includeColleagues = true) =>
            PursuitTarget = PlayerScripts.Player.PlayerList.Find(p => p != null && p.PlayerCode == playerCode);
    }

    public class FootPatrolRoute : Component
    {
        public string RouteName { get; set; }
        public Il2CppInterop.Runtime.InteropTypes.Arrays.Il2CppReferenceArray<Transform> Waypoints { get; set; }
        public int StartWaypointIndex { get; set; }
    }
}

namespace Il2CppScheduleOne.Map
{
    public class PoliceStation : Component
    {
        internal static readonly List<PoliceStation> Stations = new List<PoliceStation>();
        // Officers on duty at the station and free to be sent out.
        public List<PoliceOfficer> OfficerPool { get; } = new List<PoliceOfficer>();

        protected internal override void Awake() => Stations.Add(this);

        public static PoliceStation GetClosestPoliceStation(Vector3 point)
        {
            PoliceStation best = null;
            foreach (PoliceStation s in Stations)
                if (s != null && (best == null || (s.transform.position - point).sqrMagnitude < (best.transform.position - point).sqrMagnitude))
                    best = s;
            return best;
        }
    }
}
