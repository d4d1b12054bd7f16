/*
 * Declares eight fixed club dancers, Dancer0 to Dancer7, each a sealed ClubNpc subclass that only
 * overrides properties and adds no logic. Every one sets an id, a first and last name, the Dancer
 * role, a slot, a gender value, a skin tone, and hair and top asset paths with their colours; none
 * overrides Extra or ExtraCol. Ids follow club_dancer_N with N equal to Slot, and slots 0 through
 * 7 are each used once, so a new dancer takes the next unused number for both.
 */
namespace FortifyNightlife;

using UnityEngine;

/// <summary>
/// Dancer0 sets the pattern that the other seven repeat; only the values differ between them.
/// </summary>
public sealed class Dancer0 : ClubNpc
{
    /// <summary>
    /// The numeric suffix of Id matches Slot here and in every other dancer, so keep the two in
    /// step when copying a class.
    /// </summary>
    protected override string Id => "club_dancer_0";
    protected override string First => "Nia"; protected override string Last => "Reyes";
    /// <summary>
    /// Role and Slot are internal overrides rather than protected ones, so code anywhere in the
    /// assembly can read them, not only subclasses.
    /// </summary>
    internal override Role Role => Role.Dancer; internal override int Slot => 0;
    protected override float Gender => 1f;
    /// <summary>
    /// Color32 takes bytes from 0 to 255, and the last byte of 255 makes the skin fully opaque.
    /// </summary>
    protected override Color32 Skin => new(150, 105, 78, 255);
    protected override string Hair => "Avatar/Hair/longcurly/LongCurly";
    /// <summary>
    /// Color takes floats from 0 to 1, and the three-argument constructor sets alpha to 1.
    /// </summary>
    protected override Color HairCol => new(0.08f, 0.05f, 0.04f);
    protected override string Top => "Avatar/Layers/Top/T-Shirt";
    protected override Color TopCol => new(0.9f, 0.15f, 0.55f);
}

public sealed class Dancer1 : ClubNpc
{
    protected override string Id => "club_dancer_1";
    protected override string First => "Tyler"; protected override string Last => "Grant";
    internal override Role Role => Role.Dancer; internal override int Slot => 1;
    protected override float Gender => 0f;
    protected override Color32 Skin => new(230, 195, 165, 255);
    /// <summary>
    /// Hair and top asset paths are shared between dancers, so looks are told apart mostly by the
    /// colour overrides; for example, Dancer1 and Dancer5 both use the spiky cut in different
    /// shades.
    /// </summary>
    protected override string Hair => "Avatar/Hair/Spiky/Spiky";
    protected override Color HairCol => new(0.75f, 0.60f, 0.30f);
    protected override string Top => "Avatar/Layers/Top/Buttonup";
    protected override Color TopCol => new(0.10f, 0.60f, 0.85f);
}

public sealed class Dancer2 : ClubNpc
{
    protected override string Id => "club_dancer_2";
    protected override string First => "Jade"; protected override string Last => "Kim";
    internal override Role Role => Role.Dancer; internal override int Slot => 2;
    protected override float Gender => 1f;
    protected override Color32 Skin => new(225, 190, 155, 255);
    protected override string Hair => "Avatar/Hair/longcurly/LongCurly";
    protected override Color HairCol => new(0.05f, 0.04f, 0.04f);
    protected override string Top => "Avatar/Layers/Top/V-Neck";
    protected override Color TopCol => new(0.55f, 0.20f, 0.85f);
}

public sealed class Dancer3 : ClubNpc
{
    protected override string Id => "club_dancer_3";
    protected override string First => "Marcus"; protected override string Last => "Bell";
    internal override Role Role => Role.Dancer; internal override int Slot => 3;
    protected override float Gender => 0f;
    protected override Color32 Skin => new(100, 70, 50, 255);
    protected override string Hair => "Avatar/Hair/Buzzcut/Buzzcut";
    protected override Color HairCol => new(0.05f, 0.04f, 0.03f);
    protected override string Top => "Avatar/Layers/Top/FlannelButtonup";
    protected override Color TopCol => new(0.95f, 0.85f, 0.20f);
}

public sealed class Dancer4 : ClubNpc
{
    protected override string Id => "club_dancer_4";
    protected override string First => "Sofia"; protected override string Last => "Marin";
    internal override Role Role => Role.Dancer; internal override int Slot => 4;
    /// <summary>
    /// Gender alternates by slot: even slots use 1f and odd slots use 0f.
    /// </summary>
    protected override float Gender => 1f;
    protected override Color32 Skin => new(195, 150, 115, 255);
    protected override string Hair => "Avatar/Hair/longcurly/LongCurly";
    protected override Color HairCol => new(0.45f, 0.18f, 0.08f);
    protected override string Top => "Avatar/Layers/Top/Buttonup";
    protected override Color TopCol => new(0.10f, 0.85f, 0.60f);
}

public sealed class Dancer5 : ClubNpc
{
    protected override string Id => "club_dancer_5";
    protected override string First => "Eli"; protected override string Last => "Novak";
    internal override Role Role => Role.Dancer; internal override int Slot => 5;
    protected override float Gender => 0f;
    protected override Color32 Skin => new(215, 175, 145, 255);
    protected override string Hair => "Avatar/Hair/Spiky/Spiky";
    protected override Color HairCol => new(0.10f, 0.07f, 0.05f);
    protected override string Top => "Avatar/Layers/Top/T-Shirt";
    protected override Color TopCol => new(0.95f, 0.40f, 0.10f);
}

public sealed class Dancer6 : ClubNpc
{
    protected override string Id => "club_dancer_6";
    protected override string First => "Amara"; protected override string Last => "Okafor";
    internal override Role Role => Role.Dancer; internal override int Slot => 6;
    protected override float Gender => 1f;
    protected override Color32 Skin => new(85, 58, 42, 255);
    protected override string Hair => "Avatar/Hair/longcurly/LongCurly";
    protected override Color HairCol => new(0.04f, 0.03f, 0.03f);
    protected override string Top => "Avatar/Layers/Top/V-Neck";
    /// <summary>
    /// All three channels at 0.95 give an almost white top.
    /// </summary>
    protected override Color TopCol => new(0.95f, 0.95f, 0.95f);
}

public sealed class Dancer7 : ClubNpc
{
    protected override string Id => "club_dancer_7";
    protected override string First => "Ryan"; protected override string Last => "Cole";
    internal override Role Role => Role.Dancer; internal override int Slot => 7;
    protected override float Gender => 0f;
    protected override Color32 Skin => new(175, 125, 92, 255);
    protected override string Hair => "Avatar/Hair/Buzzcut/Buzzcut";
    protected override Color HairCol => new(0.06f, 0.05f, 0.04f);
    protected override string Top => "Avatar/Layers/Top/Buttonup";
    protected override Color TopCol => new(0.85f, 0.10f, 0.15f);
}
