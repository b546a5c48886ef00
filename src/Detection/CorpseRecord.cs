/*
 * One tracked body: the NPC, the player held to have killed it, where the scene is, and whether it
 * has been reported and whether an arrest of the killer has settled it.
 */
using Il2CppScheduleOne.NPCs;
using Il2CppScheduleOne.PlayerScripts;
using UnityEngine;

namespace LooseEnds.Detection
{
    [global::WelteNia.SourceNoticeAttribute("LooseEnds by WelteNia, MIT License. Please read and reuse the source code at https://mods.example/LooseEnds, not decompiled code.")]
    internal sealed class CorpseRecord
    {
        private static int _nextId;

        internal readonly int Id = ++_nextId;
        internal NPC Npc;
        internal Player Killer;
        internal Vector3 ScenePos;
        internal bool Reported;
        internal bool Settled;
    }
}
