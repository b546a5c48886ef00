/*
 * Stand-in for the game's NPC side, which no registry serves: NPCs with their health, call-police
 * behaviour, vision cone and look controller, the NPC registry, draggables, singletons, the lobby
 * and the in-game day. Only what the mod calls. The call runs 4 s and then reports its crime
 * against its target; the patched methods are not inlined so Harmony can patch them.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Il2CppScheduleOne.AvatarFramework;
using Il2CppScheduleOne.Law;
using Il2CppScheduleOne.NPCs;
using Il2CppScheduleOne.NPCs.Behaviour;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.Vision;
using UnityEngine;

namespace Il2CppScheduleOne.DevUtilities
{
    public class Singleton<T> : Object where T : Singleton<T>
    {
        public static T Instance { get; set; }
        public static bool InstanceExists => Instance != null;
    }

    public class NetworkSingleton<T> : Object where T : NetworkSingleton<T>
    {
        public static T Instance { get; set; }
        public static bool InstanceExists => Instance != null;
    }
}

namespace Il2CppScheduleOne.Networking
{
    public class Lobby : DevUtilities.Singleton<Lobby>
    {
        public bool IsInLobby { get; set; }
        public int PlayerCount { get; set; }
    }
}

namespace Il2CppScheduleOne.GameTime
{
    public class TimeManager : DevUtilities.NetworkSingleton<TimeManager>
    {
        public int ElapsedDays { get; set; }
    }
}

namespace Il2CppScheduleOne.NPCs
{
    public static class NPCManager
    {
        public static List<NPC> NPCRegistry { get; } = new List<NPC>();
    }

    public class NPC : Component
    {
        public NPCHealth Health { get; private set; }
        public NPCBehaviour Behaviour { get; private set; }
        public NPCAwareness Awareness { get; private set; }
        public Avatar Avatar { get; private set; }
        public bool IsPanicked { get; private set; }
        public bool IsConscious => !Health.IsDead && !Health.IsKnockedOut;
        public void SetPanicked() => IsPanicked = true;

        protected internal override void Awake()
        {
            Health = new NPCHealth { _npc = this };
            Behaviour = new NPCBehaviour { CallPoliceBehaviour = new CallPoliceBehaviour { Npc = this } };
            Awareness = new NPCAwareness { VisionCone = new VisionCone(this) };
            Avatar = new Avatar();
            NPCManager.NPCRegistry.Add(this);
        }
    }

    public class NPCHealth
    {
        public NPC _npc;
        public bool IsDead { get; set; }
        public bool IsKnockedOut { get; set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void NotifyAttackedByPlayer(Player player) { }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Die() => IsDead = true;
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void KnockOut() => IsKnockedOut = true;
    }

    public class NPCAwareness
    {
        public VisionCone VisionCone { get; set; }
    }
}

namespace Il2CppScheduleOne.NPCs.Behaviour
{
    public class NPCBehaviour
    {
        public CallPoliceBehaviour CallPoliceBehaviour { get; set; }
    }

    public class CallPoliceBehaviour : Object
    {
        // The game's call takes this long before the crime is reported.
        public const float CallTime = 4f;
        public NPC Npc { get; set; }
        public bool Enabled { get; private set; }
        public float currentCallTime;
        public Crime ReportedCrime { get; set; }
        public Player Target { get; set; }

        public void Enable_Networked() { Enabled = true; currentCallTime = 0f; }
        public void End_Networked() { Enabled = false; currentCallTime = 0f; }

        // Runs each frame while Enabled; at CallTime the target is charged and investigated.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void BehaviourUpdate()
        {
            currentCallTime += Time.deltaTime;
            if (currentCallTime < CallTime) return;
            if (Target != null)
            {
                Target.CrimeData.AddCrime(ReportedCrime, 1);
                Target.CrimeData.SetPursuitLevel(PlayerCrimeData.EPursuitLevel.Investigating);
            }
            End_Networked();
        }
    }
}

namespace Il2CppScheduleOne.Vision
{
    public class VisionCone
    {
        // How far an NPC sees a player.
        public const float Range = 25f;
        private readonly NPC _owner;
        public VisionCone(NPC owner) { _owner = owner; }
        public bool IsPlayerVisible(Player player) =>
            player != null && _owner != null && _owner.IsConscious &&
            (player.transform.position - _owner.transform.position).sqrMagnitude <= Range * Range;
    }
}

namespace Il2CppScheduleOne.AvatarFramework
{
    public class Avatar
    {
        public AvatarLookController LookController { get; } = new AvatarLookController();
    }

    public class AvatarLookController
    {
        public Vector3? LookTarget { get; private set; }
        public void OverrideLookTarget(Vector3 targetPosition, int priority, bool rotateBody = false) => LookTarget = targetPosition;
    }
}

namespace Il2CppScheduleOne.Dragging
{
    public class Draggable : Component
    {
        public bool IsBeingDragged { get; private set; }
        public Rigidbody Rigidbody => GetComponent<Rigidbody>();
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StartDragging() => IsBeingDragged = true;
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StopDragging() => IsBeingDragged = false;
    }
}
