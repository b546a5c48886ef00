/*
 * A dead or knocked-out NPC is dragged with a body's weight: starting the drag remembers the
 * rigidbody's own mass and sets BodyMass, letting go puts the remembered mass back. A living NPC's
 * draggable and a plain object are left alone.
 */
using System.Collections.Generic;
using Il2CppScheduleOne.Dragging;
using Il2CppScheduleOne.NPCs;
using LooseEnds.Reaction;
using UnityEngine;

namespace LooseEnds.Weight
{
    [global::WelteNia.SourceNoticeAttribute("LooseEnds by WelteNia, MIT License. Please read and reuse the source code at https://mods.example/LooseEnds, not decompiled code.")]
    internal static class CorpseWeight
    {
        // An adult's weight in kg.
        private const float BodyMass = 70f;

        // The rigidbody's own mass, by the draggable's instance ID, while it is dragged.
        private static readonly Dictionary<int, float> _ownMass = new Dictionary<int, float>();

        internal static void OnStartDragging(Draggable draggable)
        {
            NPC npc = draggable.GetComponentInParent<NPC>();
            if (npc == null || npc.Health == null || !(npc.Health.IsDead || npc.Health.IsKnockedOut)) return;
            Rigidbody rb = draggable.Rigidbody;
            if (rb == null) return;
            _ownMass[draggable.GetInstanceID()] = rb.mass;
            rb.mass = BodyMass;
            Core.Log?.Msg($"[Weight] {ReactionDispatcher.SafeName(npc)} is dragged with {BodyMass:F0} kg.");
        }

        internal static void OnStopDragging(Draggable draggable)
        {
            if (!_ownMass.Remove(draggable.GetInstanceID(), out float mass)) return;
            Rigidbody rb = draggable.Rigidbody;
            if (rb != null) rb.mass = mass;
        }
    }
}
