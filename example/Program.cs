/*
 * The start: does MelonLoader's part (creates the mod, applies its Harmony patches, initialises it,
 * calls OnUpdate each frame, unloads the scene) and the engine's (StandIn.World runs the clock, the
 * calls and the patrols) over a small scene built from the stand-ins, so the log shows each job once.
 */
using System;
using HarmonyLib;
using Il2CppScheduleOne.Dragging;
using Il2CppScheduleOne.Map;
using Il2CppScheduleOne.NPCs;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.Police;
using LooseEnds;
using UnityEngine;

StandIn.World.Reset();
Core mod = new Core();
// PatchAll applies every Harmony patch class in the mod's assembly, and it comes before any health
// or drag call below so those calls already run through the patches.
new Harmony("LooseEnds").PatchAll(typeof(Core).Assembly);
mod.OnInitializeMelon();

T Spawn<T>(string name, float x, float z) where T : Component, new()
{
    GameObject go = new GameObject(name);
    go.transform.position = new Vector3(x, 0f, z);
    return go.AddComponent<T>();
}
void Run(float seconds)
{
    // Each step is a 0.1 s frame with the world advanced before the mod's update, so Run(5f) gives
    // Math.Round(50) = 50 frames.
    for (int i = 0; i < (int)Math.Round(seconds / 0.1f); i++)
    {
        StandIn.World.Frame(0.1f);
        mod.OnUpdate();
    }
}

PoliceStation station = Spawn<PoliceStation>("Police station", 60f, 0f);
for (int i = 0; i < 3; i++) station.OfficerPool.Add(Spawn<PoliceOfficer>($"Officer {i + 1}", 60f, 0f));
Player killer = Spawn<Player>("Player", 3f, 0f);
killer.PlayerCode = "P1";
NPC victim = Spawn<NPC>("Victim", 0f, 0f);
NPC witness = Spawn<NPC>("Witness", -20f, 0f);
NPC finder = Spawn<NPC>("Finder", 40f, 0f);
// The body is a child of the victim so a search up the parents from the draggable finds the NPC,
// and its own 8 kg mass is what release must restore (70 kg while dragged).
GameObject limb = new GameObject("Victim's body");
limb.transform.SetParent(victim.transform, false);
Rigidbody rb = limb.AddComponent<Rigidbody>();
rb.mass = 8f;
Draggable body = limb.AddComponent<Draggable>();

Console.WriteLine("-- the player attacks and kills the victim; the witness sees it");
// The attack comes before the death so the death has a player to pin; the witness, 23 m from the
// killer, is inside the 25 m vision range, while the finder at 37 m is not.
victim.Health.NotifyAttackedByPlayer(killer);
victim.Health.Die();
Console.WriteLine("-- the player drags the body away and leaves");
body.StartDragging();
Console.WriteLine($"   mass while dragged: {rb.mass} kg");
// The body moves to (2, 0, 2) during the drag, and an unreported body's scene follows the NPC's
// position on each tracker tick.
victim.transform.position = new Vector3(2f, 0f, 2f);
body.StopDragging();
Console.WriteLine($"   mass after release: {rb.mass} kg");
killer.transform.position = new Vector3(200f, 0f, 0f);
// Ten frames give the tracker two half-second ticks, and no conscious NPC stands within 8 m of the
// body yet.
Run(1f);
Console.WriteLine("-- a passer-by comes to the body");
// Two metres from the body at (2, 0, 2), so the next tracker tick makes this NPC the finder.
finder.transform.position = new Vector3(4f, 0f, 2f);
Run(5f);
Console.WriteLine($"-- after the call: {killer.PlayerCode} is {killer.CrimeData.CurrentPursuitLevel}; officers walk to the scene");
Run(30f);
Console.WriteLine("-- the player comes back near the body");
killer.transform.position = new Vector3(15f, 0f, 2f);
Run(1f);
Console.WriteLine($"-- {killer.PlayerCode} is {killer.CrimeData.CurrentPursuitLevel} with {killer.CrimeData.Crimes.Count} crime(s); later the pursuit is over");
// The pursuit is reset by hand so the next step starts with no pursuit.
killer.CrimeData.SetPursuitLevel(Il2CppScheduleOne.PlayerScripts.PlayerCrimeData.EPursuitLevel.None);
Console.WriteLine("-- the player walks past the witness");
// Five metres from the witness at x = -20, well inside the vision range.
killer.transform.position = new Vector3(-15f, 0f, 0f);
Run(6f);
mod.OnSceneWasUnloaded(1, "Main");
