/*
 * Three sealed ClubNpc subclasses, one bartender and two bouncers, each supplying fixed identity
 * and appearance values. Each gives an Id, first and last name, a Role and a Slot within that
 * role, a Gender value, a skin colour, and hair and top asset paths with their colours. How these
 * values are used is decided by ClubNpc. Slot keeps the two bouncers apart, numbering them 0 and 1
 * under the same Role.
 */
using UnityEngine;

namespace FortifyNightlife
{
    // ------------------------------------------------------------------
    //  CLUB NPCs: bouncers on the door, a bartender behind the bar
    // ------------------------------------------------------------------

    public sealed class Bartender0 : ClubNpc
    {
        protected override string Id => "club_bartender_0";
        protected override string First => "Lena";
        protected override string Last => "Voss";
        internal override Role Role => Role.Bartender;
        internal override int Slot => 0;
        /// <summary>
        /// 1 here and 0 for both bouncers; ClubNpc decides what the value means.
        /// </summary>
        protected override float Gender => 1f;
        protected override Color32 Skin => new Color32(235, 200, 170, 255);
        protected override string Hair => "Avatar/Hair/longcurly/LongCurly";
        protected override Color HairCol => new Color(0.6f, 0.1f, 0.12f);
        protected override string Top => "Avatar/Layers/Top/Buttonup";
        protected override Color TopCol => new Color(0.05f, 0.05f, 0.06f);
    }

    public sealed class Bouncer0 : ClubNpc
    {
        protected override string Id => "club_bouncer_0";
        protected override string First => "Tank";
        protected override string Last => "Morrow";
        internal override Role Role => Role.Bouncer;
        internal override int Slot => 0;
        protected override float Gender => 0f;
        protected override Color32 Skin => new Color32(110, 76, 55, 255);
        protected override string Hair => "Avatar/Hair/Buzzcut/Buzzcut";
        protected override Color HairCol => new Color(0.04f, 0.03f, 0.03f);
        protected override string Top => "Avatar/Layers/Top/T-Shirt";
        protected override Color TopCol => new Color(0.04f, 0.04f, 0.05f);
        /// <summary>
        /// Only the bouncers override Height, here 1.1 and 1.12 for the other one; the bartender
        /// keeps ClubNpc's value.
        /// </summary>
        protected override float Height => 1.1f;
    }

    public sealed class Bouncer1 : ClubNpc
    {
        protected override string Id => "club_bouncer_1";
        protected override string First => "Viktor";
        protected override string Last => "Sorokin";
        internal override Role Role => Role.Bouncer;
        /// <summary>
        /// Second bouncer slot; Bouncer0 holds slot 0.
        /// </summary>
        internal override int Slot => 1;
        protected override float Gender => 0f;
        protected override Color32 Skin => new Color32(225, 190, 160, 255);
        protected override string Hair => "Avatar/Hair/Buzzcut/Buzzcut";
        protected override Color HairCol => new Color(0.4f, 0.3f, 0.2f);
        protected override string Top => "Avatar/Layers/Top/T-Shirt";
        protected override Color TopCol => new Color(0.04f, 0.04f, 0.05f);
        protected override float Height => 1.12f;
    }
}
