/*
 * Stand-in for the engine's frame loop, which no registry serves: what Unity and the game would run
 * each frame around the mod's OnUpdate - the clock, every NPC's active police call and the foot
 * patrols' walking - and the reset of the stand-in world between scenes.
 */
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Law;
using Il2CppScheduleOne.Map;
using Il2CppScheduleOne.NPCs;
using Il2CppScheduleOne.PlayerScripts;
using UnityEngine;

namespace StandIn
{
    public static class World
    {
        public static void Frame(float dt)
        {
            Time.deltaTime = dt;
            Time.time += dt;
            foreach (NPC npc in NPCManager.NPCRegistry.ToArray())
                if (npc != null && npc.IsConscious && npc.Behaviour.CallPoliceBehaviour.Enabled)
                    npc.Behaviour.CallPoliceBehaviour.BehaviourUpdate();
            if (LawManager.InstanceExists)
                foreach (PatrolGroup group in LawManager.Instance.Patrols.ToArray()) group.Walk(dt);
        }

        // An empty world at time 0, with a law manager and day 0 and no network.
        public static void Reset()
        {
            NPCManager.NPCRegistry.Clear();
            Player.PlayerList.Clear();
            PoliceStation.Stations.Clear();
            LawManager.Instance = new LawManager();
            NetworkSingleton<Il2CppScheduleOne.GameTime.TimeManager>.Instance = new Il2CppScheduleOne.GameTime.TimeManager();
            Singleton<Il2CppScheduleOne.Networking.Lobby>.Instance = null;
            Il2CppFishNet.InstanceFinder.NetworkManager = null;
            Time.time = 0f;
            Time.deltaTime = 0f;
        }
    }
}
