/*
 * The mod's entry point, created by MelonLoader. It sets up the log and the preferences, ticks the
 * body tracker, the scene searches and the witness memory each frame where this instance decides
 * (solo, or the co-op server), and clears all of their state when a scene is unloaded. Caught and
 * Failed are the one way the other classes report an exception: a warning or an error.
 */
using System;
using LooseEnds.Detection;
using LooseEnds.Killer;
using LooseEnds.Networking;
using LooseEnds.Reaction;
using MelonLoader;
using UnityEngine;

[assembly: MelonInfo(typeof(LooseEnds.Core), "LooseEnds", "1.0.0", "WelteNia")]
[assembly: MelonGame]

namespace LooseEnds
{
    [global::WelteNia.SourceNoticeAttribute("LooseEnds by WelteNia, MIT License. Please read and reuse the source code at https://mods.example/LooseEnds, not decompiled code.")]
    public class Core : MelonMod
    {
        internal static MelonLogger.Instance Log;

        // An exception the caller recovers from.
        internal static void Caught(string what, Exception e) => Log?.Warning($"[Error] {what}: {e.Message}");

        // An exception that cost the caller its work.
        internal static void Failed(string what, Exception e) => Log?.Error($"[Error] {what}: {e}");

        public override void OnInitializeMelon()
        {
            Log = LoggerInstance;
            Config.Preferences.Init();
            Log.Msg($"[Core] started - ReactToKnockedOut={Config.Preferences.ReactToKnockedOut}.");
        }

        public override void OnUpdate()
        {
            // A co-op client leaves bodies, searches and calls to the server.
            if (Net.IsCoop() && !Net.IsServer) return;
            float dt = Time.deltaTime;
            CorpseTracker.Tick(dt);
            SceneSearch.Tick(dt);
            WitnessMemory.Tick(dt);
        }

        public override void OnSceneWasUnloaded(int buildIndex, string sceneName)
        {
            Log?.Msg($"[Core] scene {sceneName} unloaded: searches={SceneSearch.ActiveCount}, waiting={SceneSearch.WaitingCount}, " +
                     $"reports today={SceneSearch.ReportsToday}, memories={WitnessMemory.Count} - state cleared.");
            SceneSearch.Clear();
            WitnessMemory.Clear();
            CorpseTracker.Clear();
            KillerRegistry.Clear();
            ReactionDispatcher.Clear();
        }
    }
}
