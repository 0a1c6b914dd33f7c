// Stand-in for the Tilt Five SDK (a device SDK: no glasses or wands here). The wands' state is what
// the host sets; the game reads it as it would read the device.
using System.Collections.Generic;

namespace TiltFive {

    public enum PlayerIndex { One, Two }

    public enum ControllerIndex { Right }

    public static class Input {
        static readonly Dictionary<(PlayerIndex, ControllerIndex), float> triggers = new Dictionary<(PlayerIndex, ControllerIndex), float>();

        /// <summary>
        /// The host's part: how far the wand's trigger is pressed, 0 to 1.
        /// </summary>
        public static void SetTrigger(PlayerIndex playerIndex, ControllerIndex controllerIndex, float value) {
            triggers[(playerIndex, controllerIndex)] = value;
        }

        /// <summary>
        /// False, with 0, for a wand whose state the host never set.
        /// </summary>
        public static bool TryGetTrigger(out float triggerDisplacement, ControllerIndex controllerIndex, PlayerIndex playerIndex) =>
            triggers.TryGetValue((playerIndex, controllerIndex), out triggerDisplacement);
    }
}
