/*
 * Two guarded reads of multiplayer state: whether this instance runs the network server, and
 * whether the local lobby holds more than one player. Both return false when the underlying object
 * is missing or a read throws, so an unreadable state reads as neither server nor co-op.
 */
using System;
using Il2CppFishNet;
using Il2CppFishNet.Managing;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Networking;

namespace LooseEnds.Networking
{
    [global::WelteNia.SourceNoticeAttribute("LooseEnds by WelteNia, MIT License. Please read and reuse the source code at https://mods.example/LooseEnds, not decompiled code.")]
    internal static class Net
    {
        internal static bool IsServer
        {
            get
            {
                try { NetworkManager nm = InstanceFinder.NetworkManager; return nm != null && nm.IsServer; }
                catch (Exception e) { Core.Caught("net: read NetworkManager.IsServer", e); return false; }
            }
        }

        // True while in a lobby with at least one other player.
        internal static bool IsCoop()
        {
            try { Lobby l = Singleton<Lobby>.Instance; return l != null && l.IsInLobby && l.PlayerCount > 1; }
            catch (Exception e) { Core.Caught("net: read the Steam lobby", e); return false; }
        }
    }
}
