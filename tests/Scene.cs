/*
 * Test helper: the mod patched and started once, a fresh stand-in world per test, frames as the
 * example runs them, and the log captured for assertions.
 */
using System;
using System.IO;
using HarmonyLib;
using Il2CppScheduleOne.Map;
using Il2CppScheduleOne.NPCs;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.Police;
using LooseEnds;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LooseEnds.Tests
{
    internal sealed class Scene
    {
        private static Core _mod;
        internal readonly StringWriter Log = new StringWriter();
        internal Core Mod => _mod;

        internal Scene()
        {
            if (_mod == null)
            {
                new Harmony("LooseEnds.Tests").PatchAll(typeof(Core).Assembly);
                _mod = new Core();
            }
            _mod.OnSceneWasUnloaded(0, "test");
            StandIn.World.Reset();
            Console.SetOut(Log);
            _mod.OnInitializeMelon();
        }

        internal void Run(float seconds)
        {
            for (int i = 0; i < (int)Math.Round(seconds / 0.1f); i++) { StandIn.World.Frame(0.1f); _mod.OnUpdate(); }
        }

        internal int Count(string text) => Log.ToString().Split(text).Length - 1;

        internal static T Spawn<T>(string name, float x, float z = 0f) where T : Component, new()
        {
            GameObject go = new GameObject(name);
            go.transform.position = new Vector3(x, 0f, z);
            return go.AddComponent<T>();
        }

        internal static Player Player(string code, float x)
        {
            Player p = Spawn<Player>(code, x);
            p.PlayerCode = code;
            return p;
        }

        internal static PoliceStation Station(float x, int officers)
        {
            PoliceStation s = Spawn<PoliceStation>("station", x);
            for (int i = 0; i < officers; i++) s.OfficerPool.Add(Spawn<PoliceOfficer>($"officer{i}", x));
            return s;
        }

        // An NPC at x = 0 attacked by the killer (if any) and killed.
        internal static NPC Kill(Player killer, string name = "victim")
        {
            NPC victim = Spawn<NPC>(name, 0f);
            if (killer != null) victim.Health.NotifyAttackedByPlayer(killer);
            victim.Health.Die();
            return victim;
        }

        // A killed NPC and a bystander next to the body, so a report starts.
        internal static NPC KillAndReport(Player killer)
        {
            NPC victim = Kill(killer);
            Spawn<NPC>("finder", 3f);
            return victim;
        }
    }
}
