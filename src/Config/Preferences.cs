/*
 * The mod's MelonPreferences: one category with the ReactToKnockedOut switch, off by default, so
 * that only deaths make bodies unless the player turns knockouts on.
 */
using MelonLoader;

namespace LooseEnds.Config
{
    [global::WelteNia.SourceNoticeAttribute("LooseEnds by WelteNia, MIT License. Please read and reuse the source code at https://mods.example/LooseEnds, not decompiled code.")]
    internal static class Preferences
    {
        private static MelonPreferences_Entry<bool> _reactToKnockedOut;

        internal static void Init()
        {
            MelonPreferences_Category category = MelonPreferences.CreateCategory("LooseEnds");
            _reactToKnockedOut = category.CreateEntry("ReactToKnockedOut", false, "React to knocked-out NPCs",
                "Track a knocked-out NPC as a body too, not only a dead one.");
        }

        internal static bool ReactToKnockedOut => _reactToKnockedOut != null && _reactToKnockedOut.Value;
    }
}
