/*
 * How a citizen who calls the police reacts: they panic.
 */
using System;
using Il2CppScheduleOne.NPCs;

namespace LooseEnds.Reaction
{
    [global::WelteNia.SourceNoticeAttribute("LooseEnds by WelteNia, MIT License. Please read and reuse the source code at https://mods.example/LooseEnds, not decompiled code.")]
    internal static class CitizenReaction
    {
        /// <summary>
        /// ReportScene calls this before setting up the call; a failure to panic is only logged as
        /// a warning and does not stop the report.
        /// </summary>
        internal static void Alert(NPC npc)
        {
            try { npc.SetPanicked(); }
            catch (Exception e) { Core.Caught("reaction: panic the caller", e); }
        }
    }
}
