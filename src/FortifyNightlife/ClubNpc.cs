/*
 * Base for club staff NPCs: subclasses supply identity, role, slot and look. The prefab builder
 * turns these into appearance defaults, a spawn point and a schedule that walks to that same
 * holding spot. On creation the instance registers with People, reapplies its clothing layers to
 * the live appearance and then turns its schedule off.
 */
using S1API.Entities;
using S1API.Entities.Appearances;
using S1API.Entities.Schedule;
using S1API.Map;
using UnityEngine;

namespace FortifyNightlife;

public abstract class ClubNpc : NPC
{
    protected abstract string Id { get; }
    protected abstract string First { get; }
    protected abstract string Last { get; }
    internal abstract Role Role { get; }
    internal abstract int Slot { get; }

    protected abstract float Gender { get; }
    protected abstract Color32 Skin { get; }
    protected abstract string Hair { get; }
    protected abstract Color HairCol { get; }
    protected virtual string Bottom => "Avatar/Layers/Bottom/Jeans";
    protected virtual Color BottomCol => new(0.08f, 0.08f, 0.10f);
    protected abstract string Top { get; }
    protected abstract Color TopCol { get; }
    protected virtual string? Extra => null;
    protected virtual Color ExtraCol => Color.black;
    protected virtual float Height => 1.0f;

    public override bool IsPhysical => true;

    /// <summary>
    /// Spreads staff on a grid, with X stepping 0.8 per slot and Z stepping 1.2 per role value. For
    /// example, slot 2 with role value 1 gives (57.6, 0.8, 26.7).
    /// </summary>
    internal Vector3 Holding => new(56f + Slot * 0.8f, 0.8f, 25.5f + (int)Role * 1.2f);

    protected override void ConfigurePrefab(NPCPrefabBuilder builder)
    {
        builder
            .WithIdentity(Id, First, Last)
            .WithSpawnPosition(Holding)
            .WithAppearanceDefaults(av =>
            {
                av.Gender = Gender;
                av.Height = Height;
                // Bouncers get weight 1.0 and every other role gets 0.45.
                av.Weight = Role == Role.Bouncer ? 1.0f : 0.45f;
                av.SkinColor = Skin;
                av.HairPath = Hair;
                av.HairColor = HairCol;
                // A gender above 0.5 picks the smiling face, otherwise the neutral one; OnCreated
                // repeats these layers, so any look change must be made in both places.
                av.WithFaceLayer<FaceLayerFields.Face>(
                    Gender > 0.5f ? "Avatar/Layers/Face/Face_SlightSmile" : "Avatar/Layers/Face/Face_Neutral", Color.black)
                  .WithBodyLayer<BodyLayerFields.Shirts>(Top, TopCol)
                  .WithBodyLayer<BodyLayerFields.Pants>(Bottom, BottomCol)
                  .WithAccessoryLayer<AccessoryFields.Feet>(
                      "Avatar/Accessories/Feet/Sneakers/Sneakers", Role == Role.Bouncer ? Color.black : Color.white);
                // The head accessory is added only when a subclass overrides Extra.
                if (Extra is not null)
                    av.WithAccessoryLayer<AccessoryFields.Head>(Extra, ExtraCol);
            })
            .WithSchedule(plan => plan.WalkTo(Holding));
    }

    protected override void OnCreated()
    {
        base.OnCreated();
        // Registration comes before the guarded appearance work, so it still happens if that work
        // throws.
        People.Register(this);
        try
        {
            var a = Appearance.Set<CustomizationFields.HairStyle>(Hair)
                              .WithFaceLayer<FaceLayerFields.Face>(
                                  Gender > 0.5f ? "Avatar/Layers/Face/Face_SlightSmile" : "Avatar/Layers/Face/Face_Neutral", Color.black)
                              .WithBodyLayer<BodyLayerFields.Shirts>(Top, TopCol)
                              .WithBodyLayer<BodyLayerFields.Pants>(Bottom, BottomCol)
                              .WithAccessoryLayer<AccessoryFields.Feet>(
                                  "Avatar/Accessories/Feet/Sneakers/Sneakers", Role == Role.Bouncer ? Color.black : Color.white);
            if (Extra is not null) a = a.WithAccessoryLayer<AccessoryFields.Head>(Extra, ExtraCol);
            a.Build();
        }
        catch
        {
            // If the layered rebuild throws, a plain Build is tried instead, and any failure there
            // is ignored.
            try { Appearance.Build(); }
            catch { }
        }
        // The schedule is turned off last, and a failure here is also ignored.
        try { Schedule.Disable(); } catch { }
    }
}
