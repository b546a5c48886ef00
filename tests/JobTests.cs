/*
 * One test per job of the mod, through the patched stand-in game methods and the mod's own ticks.
 */
using System.IO;
using Il2CppScheduleOne.Dragging;
using Il2CppScheduleOne.NPCs;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.Police;
using LooseEnds.Reaction;
using UnityEngine;
using Xunit;

namespace LooseEnds.Tests
{
    public class JobTests
    {
        [Fact]
        public void DraggedBodyWeighsLikeABodyUntilReleased()
        {
            // The Scene is built only for its side effects, the reset world and the re-initialised
            // mod, because this test reads no log.
            new Scene();
            Draggable Body(string name, bool dead)
            {
                NPC npc = Scene.Spawn<NPC>(name, 0f);
                if (dead) npc.Health.Die();
                // Both bodies start at 8, so a changed mass can be told apart from the one set
                // here and from Rigidbody's default of 1.
                npc.gameObject.AddComponent<Rigidbody>().mass = 8f;
                return npc.gameObject.AddComponent<Draggable>();
            }
            Draggable dead = Body("dead", true), living = Body("living", false);
            dead.StartDragging(); living.StartDragging();
            // While dragged, only the dead body reports 70, and the living NPC keeps its own 8.
            Assert.Equal(70f, dead.Rigidbody.mass);
            Assert.Equal(8f, living.Rigidbody.mass);
            // Releasing the dead body must put back the 8 it had before dragging rather than keep
            // 70.
            dead.StopDragging();
            Assert.Equal(8f, dead.Rigidbody.mass);
        }

        [Fact]
        public void DeathReadsBackTheAttackerAndWitnessesRememberThem()
        {
            Scene s = new Scene();
            Player p1 = Scene.Player("P1", 3f);
            // Near is 10 units from the victim at x = 0 and 13 from P1 at x = 3, while far is 100
            // and 103 away, so the distance the mod applies to pick witnesses lies somewhere
            // between those.
            NPC near = Scene.Spawn<NPC>("near", -10f), far = Scene.Spawn<NPC>("far", -100f);
            Scene.Kill(p1);
            // A second death with no attacker is expected to log "killer=none" and to add nothing
            // to the witness memory.
            Scene.Kill(null, "other");
            Assert.Equal(1, s.Count("victim died, killer=P1."));
            Assert.Equal(1, s.Count("other died, killer=none."));
            Assert.Equal(1, s.Count("near will recognise P1"));
            Assert.Equal(0, s.Count("far will recognise"));
            // Exactly one witness and killer pair is stored: near with P1.
            Assert.Equal(1, WitnessMemory.Count);
        }

        [Fact]
        public void KnockoutIsTrackedOnlyWithThePreference()
        {
            Scene s = new Scene();
            // Without a preference file the knock-out must log no "[Body]" line at all.
            Scene.Spawn<NPC>("off", 0f).Health.KnockOut();
            Assert.Equal(0, s.Count("[Body]"));
            Directory.CreateDirectory("UserData");
            File.WriteAllText("UserData/MelonPreferences.cfg", "[LooseEnds]\nReactToKnockedOut = true\n");
            // The file is deleted in finally because every later Scene calls OnInitializeMelon
            // again and must find the default of false, as the last test of this class asserts.
            try { s.Mod.OnInitializeMelon(); } finally { File.Delete("UserData/MelonPreferences.cfg"); }
            NPC on = Scene.Spawn<NPC>("on", 0f);
            on.Health.KnockOut();
            // A death after a tracked knock-out must count as the same body rather than be tracked
            // twice, hence the counts of one.
            on.Health.Die();
            Assert.Equal(1, s.Count("tracked"));
            Assert.Equal(1, s.Count("on is the same body"));
        }

        [Fact]
        public void FoundBodyBecomesASceneOnlyCallThatStartsASearch()
        {
            Scene s = new Scene();
            Scene.Station(60f, 3);
            // P1 stands 200 units away, far from the body at 0 and from the finder at 3.
            Player p1 = Scene.Player("P1", 200f);
            NPC victim = Scene.KillAndReport(p1);
            s.Run(1f);
            NPC finder = NPCManager.NPCRegistry.Find(n => n.name == "finder");
            Assert.True(finder.Behaviour.CallPoliceBehaviour.Enabled);
            Assert.True(finder.IsPanicked);
            Assert.NotNull(finder.Avatar.LookController.LookTarget);
            // After five seconds in all the finder's call has ended, yet P1 has no pursuit and no
            // crimes. The call only starts a search, which is counted in SceneSearch.ActiveCount.
            s.Run(4f);
            Assert.False(finder.Behaviour.CallPoliceBehaviour.Enabled);
            Assert.Equal(PlayerCrimeData.EPursuitLevel.None, p1.CrimeData.CurrentPursuitLevel);
            Assert.Empty(p1.CrimeData.Crimes);
            Assert.Equal(1, SceneSearch.ActiveCount);
        }

        [Fact]
        public void SearchChargesOnlyTheKillerSeenNearTheBody()
        {
            Scene s = new Scene();
            Scene.Station(60f, 3);
            Player p1 = Scene.Player("P1", 200f), p2 = Scene.Player("P2", 300f);
            Scene.KillAndReport(p1);
            // The station at x = 60 is 60 units from the body, and forty seconds are enough for
            // its officers to arrive.
            s.Run(40f);
            Assert.Equal(1, s.Count("officers reached the scene"));
            // Moving P2 to x = 10 puts a player next to the body while the search is running. The
            // test expects only a suspicion level for P2, with no crime recorded, because P2 is
            // not the killer.
            p2.transform.position = new Vector3(10f, 0f, 0f);
            s.Run(1f);
            Assert.Equal(PlayerCrimeData.EPursuitLevel.Investigating, p2.CrimeData.CurrentPursuitLevel);
            Assert.Empty(p2.CrimeData.Crimes);
            Assert.Equal(1, s.Count("P2 is the suspect - Investigating, not the killer"));
        }

        [Fact]
        public void WitnessRecognisesTheKillerAndCalls()
        {
            Scene s = new Scene();
            Player p1 = Scene.Player("P1", 3f);
            NPC witness = Scene.Spawn<NPC>("witness", -10f);
            Scene.Kill(p1);
            // Six seconds are 60 frames, enough for the call both to start and to connect.
            s.Run(6f);
            Assert.Equal(1, s.Count("witness recognised P1 - CALLING the police"));
            Assert.Equal(1, s.Count("CONNECTED - P1 is Investigating"));
        }

        [Fact]
        public void CoopClientRunsNoLogicButServerAndSoloDo()
        {
            // Each tuple gives the lobby state, the server flag and the expected number of "found
            // the body" lines. A client in a two-player lobby expects 0, the host 1, and a solo
            // game with IsServer false also 1.
            foreach ((bool coop, bool server, int calls) in new[] { (true, false, 0), (true, true, 1), (false, false, 1) })
            {
                // The new Scene resets the lobby and network manager to null before this pass sets
                // its own.
                Scene s = new Scene();
                Il2CppScheduleOne.DevUtilities.Singleton<Il2CppScheduleOne.Networking.Lobby>.Instance =
                    new Il2CppScheduleOne.Networking.Lobby { IsInLobby = coop, PlayerCount = coop ? 2 : 1 };
                Il2CppFishNet.InstanceFinder.NetworkManager = new Il2CppFishNet.Managing.NetworkManager { IsServer = server };
                Scene.KillAndReport(Scene.Player("P1", 200f));
                s.Run(1f);
                Assert.Equal(calls, s.Count("found the body"));
            }
        }

        [Fact]
        public void StartCreatesThePreferenceAndUnloadClearsAllState()
        {
            Scene s = new Scene();
            // With no preference file the entry takes its default of false.
            Assert.False(LooseEnds.Config.Preferences.ReactToKnockedOut);
            // The station has no officers, so the report cannot be sent and stays waiting.
            Scene.Station(60f, 0);
            Player p1 = Scene.Player("P1", 3f);
            Scene.Spawn<NPC>("witness", -10f);
            NPC victim = Scene.KillAndReport(p1);
            s.Run(5f);
            Assert.Equal(1, SceneSearch.WaitingCount);
            Assert.Equal(1, WitnessMemory.Count);
            s.Mod.OnSceneWasUnloaded(1, "Main");
            Assert.Equal(0, SceneSearch.WaitingCount + SceneSearch.ActiveCount + SceneSearch.ReportsToday + WitnessMemory.Count);
            Scene.Spawn<NPC>("finder2", 1f);
            s.Run(1f);
            // The count runs over the whole log captured since this Scene was built.
            Assert.Equal(1, s.Count("found the body"));
        }
    }
}
