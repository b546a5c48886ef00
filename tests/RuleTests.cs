/*
 * The rules and error paths the jobs rest on: settling by arrest, officers per report, the waiting
 * report, the search's timeouts, and the witness's failed call, cooldown and forgetting.
 */
using Il2CppScheduleOne.GameTime;
using Il2CppScheduleOne.NPCs;
using Il2CppScheduleOne.PlayerScripts;
using LooseEnds.Reaction;
using Xunit;

namespace LooseEnds.Tests
{
    /// <summary>
    /// Checks the mod's rules through the captured log and the SceneSearch and WitnessMemory
    /// counters.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void ArrestSettlesTheBodyAndItsWaitingReport()
        {
            Scene s = new Scene();
            // The station has no officers, so the report stays waiting while the witness remembers
            // P1.
            Scene.Station(60f, 0);
            Player p1 = Scene.Player("P1", 3f);
            Scene.Spawn<NPC>("witness", -10f);
            Scene.KillAndReport(p1);
            s.Run(5f);
            Assert.Equal(1, SceneSearch.WaitingCount);
            // The arrest alone must clear both the witness memory and the waiting report within
            // one second.
            p1.IsArrested = true;
            s.Run(1f);
            Assert.Equal(0, WitnessMemory.Count);
            Assert.Equal(0, SceneSearch.WaitingCount);
            Assert.Equal(1, s.Count("settled by an arrest"));
        }

        [Fact]
        public void ReportsOfADayAskForMoreOfficersAndABusyStationQueues()
        {
            Scene s = new Scene();
            // Six officers are exactly enough for the first three reports, which ask for 1, 2 and
            // 3 officers.
            var station = Scene.Station(60f, 6);
            // Each player is new, and five seconds are run before the next kill so that every
            // report is handled on its own.
            for (int i = 0; i < 3; i++) { Scene.KillAndReport(Scene.Player("P" + i, 200f)); s.Run(5f); }
            Assert.Equal(1, s.Count("1 of 1 officer(s)"));
            Assert.Equal(1, s.Count("2 of 2 officer(s)"));
            Assert.Equal(1, s.Count("3 of 3 officer(s)"));
            // All six officers are still out, so this fourth report must wait.
            Scene.KillAndReport(Scene.Player("P9", 200f));
            s.Run(5f);
            Assert.Equal(1, SceneSearch.WaitingCount);
            station.OfficerPool.Add(Scene.Spawn<Il2CppScheduleOne.Police.PoliceOfficer>("spare", 60f));
            // The spare officer is sent to the waiting report. Its log line reads "1 of 3", so the
            // number asked for is three here and is not raised to four.
            s.Run(6f);
            Assert.Equal(0, SceneSearch.WaitingCount);
            Assert.Equal(1, s.Count("1 of 3 officer(s)"));
        }

        [Fact]
        public void WaitingReportIsDroppedAfter120s()
        {
            Scene s = new Scene();
            Scene.Station(60f, 0);
            Scene.KillAndReport(Scene.Player("P1", 200f));
            // 130 seconds run past the 120-second limit a waiting report has with no free officer.
            s.Run(130f);
            Assert.Equal(1, s.Count("no officer came free within 120s"));
            Assert.Equal(0, SceneSearch.WaitingCount);
        }

        [Fact]
        public void SearchTimesOutAndFreesItsOfficers()
        {
            Scene s = new Scene();
            // The body at x = 0 is 1000 units from this station, too far for its one officer to
            // arrive within 240 seconds.
            var far = Scene.Station(1000f, 1);
            Scene.KillAndReport(Scene.Player("P1", 2000f));
            s.Run(250f);
            Assert.Equal(1, s.Count("no officer reached the scene within 240s"));
            // After the timeout the officer is back in the pool.
            Assert.Single(far.OfficerPool);
            // Building a second Scene redirects the console to its own log, so the first Scene's
            // log gets no more lines.
            Scene near = new Scene();
            Scene.Station(60f, 1);
            Scene.KillAndReport(Scene.Player("P1", 2000f));
            // Officers from x = 60 reach the scene, but P1 at x = 2000 is never near the body, so
            // the search ends on its own time limit.
            near.Run(160f);
            Assert.Equal(1, near.Count("time is up, nobody seen near the body"));
            Assert.Equal(0, SceneSearch.ActiveCount);
        }

        [Fact]
        public void SilencedCallFailsThenWaitsOutTheCooldown()
        {
            Scene s = new Scene();
            Player p1 = Scene.Player("P1", 3f);
            NPC witness = Scene.Spawn<NPC>("witness", -10f);
            Scene.Kill(p1);
            s.Run(1f);
            // Ending the call one second after the kill makes it fail.
            witness.Behaviour.CallPoliceBehaviour.End_Networked();
            // By twelve seconds the failure is logged.
            s.Run(11f);
            Assert.Equal(1, s.Count("witness did not connect (silenced or interrupted)"));
            // By 22 seconds there is still no second call, because of the cooldown.
            s.Run(10f);
            Assert.Equal(1, s.Count("CALLING the police"));
            // The retry comes between 22 and 32 seconds after the kill.
            s.Run(10f);
            Assert.Equal(2, s.Count("CALLING the police"));
        }

        [Fact]
        public void WitnessForgetsOnANewDayAndWhenDead()
        {
            Scene s = new Scene();
            Player p1 = Scene.Player("P1", 100f);
            NPC witness = Scene.Spawn<NPC>("witness", 90f);
            // The memories are stored directly, with no kill, so only the forgetting rules are
            // tested.
            WitnessMemory.Remember(witness, p1);
            WitnessMemory.Remember(Scene.Spawn<NPC>("other", 80f), p1);
            // The dead witness's memory is dropped on the next frames, while the living one's
            // memory is kept.
            witness.Health.Die();
            s.Run(1f);
            Assert.Equal(1, s.Count("witness is dead - memory"));
            // Moving ElapsedDays to a new day makes the remaining witness forget, which leaves the
            // count at zero.
            TimeManager.Instance.ElapsedDays = 1;
            s.Run(1f);
            Assert.Equal(1, s.Count("a new day: other forgot P1"));
            Assert.Equal(0, WitnessMemory.Count);
        }
    }
}
