/*
 * Wraps one combatant, either a cartel goon or an S1API NPC, behind one set of members so callers
 * can treat both alike. Each accessor uses Npc when it is set, falls back to Goon otherwise, and
 * turns any exception into a default such as null, false, zero or Vector3.zero. The game's NPC
 * component, reached through Native, feeds Health, Combat and Gun. A caller sets Weapon; then
 * Attack or AttackNpc arms the fighter if nothing ranged is in hand, starts the attack and sets
 * Engaged, which StandDown clears.
 */
namespace FortifyNightlife;

using UnityEngine;
using S1API.Entities;
using FybCommon;
using S1API.Cartel;

internal sealed class Fighter
{    
    public readonly CartelGoon Goon;
    public readonly NPC Npc;

    public string Weapon;
    /// <summary>
    /// Holds the native pointer of the last gun that TuneGun touched, so a gun already tuned is
    /// skipped.
    /// </summary>
    public nint Tuned;
    /// <summary>
    /// Becomes true only after an attack call returns without throwing.
    /// </summary>
    public bool Engaged;
    public float StartHp;

    public const string Pistol = "Avatar/Equippables/M1911";
    public const string Revolver = "Avatar/Equippables/Revolver";
    public const string Shotgun = "Avatar/Equippables/PumpShotgun";


    // The game's own NPC behaviour.
    public Il2CppScheduleOne.NPCs.NPC Native { get { try { return Npc != null ? (Npc.gameObject != null ? Npc.gameObject.GetComponent<Il2CppScheduleOne.NPCs.NPC>() : null) : (Goon?.GameObject != null ? Goon.GameObject.GetComponent<Il2CppScheduleOne.NPCs.NPC>() : null); } catch { return null; } } }
    public bool Spawned { get { try { return (Npc != null) ? (Npc.gameObject != null) : (Goon != null && Goon.IsSpawned); } catch { return false; } } }
    public bool Conscious { get { try { return (Npc != null) ? Npc.IsConscious : (Goon != null && Goon.IsConscious); } catch { return false; } } }
    public bool Up => Spawned && Conscious;
    public Vector3 Position { get { try { return Npc != null ? Npc.gameObject.transform.position : Goon.Position; } catch { return Vector3.zero; } } }
    public GameObject Go { get { try { return Npc != null ? Npc.gameObject : (Goon != null ? Goon.GameObject : null); } catch { return null; } } }
    public float Health { get { try { var n = Native; return n != null && n.Health != null ? n.Health.Health : 0; } catch { return 0; } } }
    public Il2CppScheduleOne.Combat.CombatBehaviour Combat { get { try { var n = Native; return n != null && n.Behaviour != null ? n.Behaviour.CombatBehaviour : null; } catch { return null; } } }

    // Reached through the avatar: whatever ranged weapon is currently in hand.
    public Il2CppScheduleOne.AvatarFramework.Equipping.AvatarRangedWeapon Gun { get { try { return Native?.Avatar?.CurrentEquippable?.TryCast<Il2CppScheduleOne.AvatarFramework.Equipping.AvatarRangedWeapon>(); } catch { return null; } } }

    public bool Fighting { get { try { var n = Combat; return n != null && n.Active; } catch { return false; } } }

    public Fighter(CartelGoon g) { Goon = g; }
    public Fighter(NPC n) { Npc = n; }
    public void WarpTo(Vector3 p) { try { if (Npc != null) Npc.Movement.Warp(p); else Goon?.WarpTo(p); } catch { } }

    public void Show(bool on) { try { if (on) FortifyApi.KeepDrawn(Native); Native?.SetVisible(on, FortifyApi.IsHost); } catch { } }

    public void Revive() { try { if (Spawned && !Conscious) { if (Npc != null) Npc.Revive(); else Native?.Health?.Revive(); } } catch { } }

    // Steer, not the combat brain: these are the game's own.
    public void MoveTo(Vector3 p) { try { Native?.Movement?.SetDestination(p); } catch { } }
    /// <summary>
    /// Height is zeroed so only yaw turns. Targets within 0.1 units (squared length 0.01) are
    /// skipped because the direction is too short to normalise; for example, an offset of 0.05
    /// gives 0.0025 and no turn.
    /// </summary>
    public void Face(Vector3 p) { try { var g = Go; if (g != null) { var d = p - g.transform.position; d.y = 0; if (d.sqrMagnitude > 0.01f) g.transform.rotation = Quaternion.LookRotation(d.normalized, Vector3.up); } } catch { } }

    /// <summary>
    /// Only goons are despawned; a fighter built from an NPC is left alone.
    /// </summary>
    public void Despawn() { if (Npc != null) return; try { if (Goon != null && Goon.IsSpawned) Goon.Despawn(); } catch { } }

    public void Arm() { var c = Combat; if (c == null || string.IsNullOrEmpty(Weapon)) return; try { c.SetWeapon(Weapon); } catch { } }

    public void Attack(Il2CppScheduleOne.PlayerScripts.Player target)
    {
        if (target == null) return;
        var c = Combat;
        // Loosens the combat behaviour's give-up rules before attacking: range 60, 1000 hits and
        // search time 30.
        try { if (c != null) { c.GiveUpRange = 60f; c.GiveUpAfterSuccessfulHits = 1000; c.DefaultSearchTime = 30f; } } catch { }
        if (Gun == null) Arm();
        // The target's GameObject is wrapped in a GoEntity because both attack calls take an
        // IEntity.
        try { if (Npc != null) Npc.CombatBehaviour.SetAndAttackTarget(new GoEntity(target.gameObject)); else Goon?.Attack(new GoEntity(target.gameObject)); Engaged = true; } catch { }
    }

    public void AttackNpc(Fighter other)
    {
        var go = other?.Go;
        if (go == null) return;
        if (Gun == null) Arm();
        try { if (Npc != null) Npc.CombatBehaviour.SetAndAttackTarget(new GoEntity(go)); else Goon?.Attack(new GoEntity(go)); Engaged = true; } catch { }
    }

    public void StandDown()
    {
        // Disables the behaviour only when it is active or enabled; Engaged is cleared either way.
        try { var c = Combat; if (c != null && (c.Active || c.Enabled)) c.Disable(); } catch { }
        Engaged = false;
    }

    public void TuneGun(float damageScale = 0.55f)
    {
        var g = Gun;
        // Damage is multiplied, so tuning the same gun twice would compound: 40 becomes 22 on the
        // first pass and 12.1 on a second. Tuned is recorded before the edits, so a gun whose
        // edits throw is not retried.
        if (g == null || g.Pointer == Tuned) return;
        Tuned = g.Pointer;
        try
        {
            g.AimTime_Min = Mathf.Min(g.AimTime_Min, 0.5f);
            // The aim minimum is capped at 0.5, and the maximum is kept between that minimum plus
            // 0.2 and 1.2. With a minimum of 0.8 and a maximum of 2.0 the result is 0.5 and 1.2,
            // while a maximum of 0.3 rises to 0.7.
            g.AimTime_Max = Mathf.Clamp(g.AimTime_Max, g.AimTime_Min + 0.2f, 1.2f);
            g.HitChance_MinRange = Mathf.Min(g.HitChance_MinRange, 0.55f);
            g.HitChance_MaxRange = Mathf.Min(g.HitChance_MaxRange, 0.22f);
            g.Damage *= damageScale;
            g.CanShootWhileMoving = true;
            g.MaxMovingShotsBeforeReposition = 3;
            g.MaxStationaryShotsBeforeReposition = 3;
            g.RepositionAfterHit = true;
        }
        catch { }
    }

    /// <summary>
    /// Uses two separate rolls: with shotguns allowed the odds are 30% shotgun, 35% pistol and 35%
    /// revolver; otherwise pistol and revolver are even.
    /// </summary>
    public static string RandomGun(bool shotgunOk) => (shotgunOk && UnityEngine.Random.value < 0.30f) ? Shotgun : (UnityEngine.Random.value < 0.5f ? Pistol : Revolver);
}

/// <summary>
/// A minimal IEntity over a bare GameObject; Scale reads the x axis and writes that value to all
/// three axes.
/// </summary>
internal sealed class GoEntity : S1API.Entities.Interfaces.IEntity
{
    private readonly GameObject _go;
    public GameObject gameObject => _go;
    public Vector3 Position { get => _go.transform.position; set => _go.transform.position = value; }
    public float Scale { get => _go.transform.localScale.x; set => _go.transform.localScale = Vector3.one * value; }
    public GoEntity(GameObject go) { _go = go; }
}
