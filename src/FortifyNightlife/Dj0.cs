/*
 * Declares the single DJ character, a sealed ClubNpc subclass built like the dancers but with the
 * Dj role.
 */
namespace FortifyNightlife;

using UnityEngine;

public sealed class Dj0 : ClubNpc
{
    protected override string Id => "club_dj_0";
    protected override string First => "DJ"; protected override string Last => "Wavy";
    internal override Role Role => Role.Dj; internal override int Slot => 0;
    protected override float Gender => 0f;
    protected override Color32 Skin => new(140, 98, 70, 255);
    protected override string Hair => "Avatar/Hair/Spiky/Spiky";
    protected override Color HairCol => new(0.20f, 0.85f, 0.90f);
    protected override string Top => "Avatar/Layers/Top/T-Shirt";
    protected override Color TopCol => new(0.15f, 0.15f, 0.18f);
    /// <summary>
    /// Unlike the dancers, it also overrides Extra and ExtraCol to add a tinted head accessory; it
    /// reuses slot 0, which differs from Dancer0 only by role.
    /// </summary>
    protected override string Extra => "Avatar/Accessories/Head/Cap/Cap";
    protected override Color ExtraCol => new(0.95f, 0.20f, 0.60f);
}
