// Stand-in for EldeLio.Compat, another mod's compatibility helper: not that mod. Cap hands back
// the movement speed cap component it keeps on an NPC's movement, made on first ask.
using Il2CppScheduleOne.NPCs;
using UnityEngine;

namespace EldeLio.Compat
{
    public sealed class SpeedCap : MonoBehaviour { }

    public static class WS_Compat
    {
        public static SpeedCap Cap(NPCMovement m) => m == null ? null : m.GetComponent<SpeedCap>() ?? m.gameObject.AddComponent<SpeedCap>();
    }
}
