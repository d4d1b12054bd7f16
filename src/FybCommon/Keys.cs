/*
 * Input reads shared by the FybCommon helpers; Ui.Capture asks MouseDown for its pending click.
 */
using UnityEngine;

namespace FybCommon
{
    internal static class Keys
    {
        /// true on the frame the mouse button went down
        public static bool MouseDown(int button) => Input.GetMouseButtonDown(button);
    }
}
