using System;
using System.Linq;

namespace DuckerLibrary
{
    /// <summary>
    /// Class of Hotkeys for controllers. Contains information about which button(s) and what exact value to react on. 
    /// </summary>
    /// <remarks>Additional conditions, like different side for channels or TV speakers can be set in the parent class.</remarks>
    /// <seealso cref="Hotkey"/>
    public class ControllerHotkey : HotkeyBase
    {
        /// <summary>
        /// Direction of the Hotkey (e.g. thumb stick left, right trigger...)
        /// </summary>
        /// <remarks>
        /// Not valid for A, B,... buttons.
        /// </remarks>
        public Direction HotkeyDirection { get; set; }

        /// <summary>
        /// Controller type (button, trigger, thumb stick, D-Pad)
        /// </summary>
        public Type HotkeyType { get; set; } = Type.Button;
        /// <summary>
        /// The button this hotkey is about
        /// </summary>
        /// <remarks>Only for buttons (or D-Pad), triggers will be set automatically depending on the HotkeyDirection.</remarks>
        public Button HotkeyButton { get; set; } = Button.A;

        /// <summary>
        /// Thumb stick dirction (horizontal or vertical)
        /// </summary>
        public StickDirection HotkeyStickDirection { get; set; } = StickDirection.Horizontal;

        /// <summary>
        /// Comparator to the key value (less, more, equal...) 
        /// </summary>
        public Comparator HotkeyComparator { get; set; } = Comparator.Equal;
        /// <summary>
        /// Value to compare to with the controller
        /// </summary>
        /// <remarks>Only applicable for triggers and thumb sticks</remarks>
        public float Value { get; set; } = 0f;

        /// <summary>
        /// Standard contructor with a left trigger, equal, 0.0
        /// </summary>
        public ControllerHotkey():
            base()
        {
            // Unlike the property initialisers, which default to Button, this gives a left trigger
            // condition: equal to 0, active, ducking.
            this.Active = true;
            this.Effect = HotkeyEffects.Duck;
            this.HotkeyType = Type.Trigger;
            this.HotkeyButton = Button.A;
            this.HotkeyDirection = Direction.Left;
            this.HotkeyStickDirection = StickDirection.Horizontal;
            this.HotkeyComparator = Comparator.Equal;
            this.Value = 0f;
        }

        /// <summary>
        /// Constructor with only active state. 
        /// </summary>
        public ControllerHotkey(bool active = true) :
            base()
        {
            // A call with no arguments binds to the parameterless constructor, so this one runs
            // only with an explicit argument.
            this.Active = active;
            this.Effect = HotkeyEffects.Duck;
            this.HotkeyType = Type.Trigger;
            this.HotkeyButton = Button.A;
            this.HotkeyDirection = Direction.Left;
            this.HotkeyStickDirection = StickDirection.Horizontal;
            this.HotkeyComparator = Comparator.Equal;
            this.Value = 0f;
        }

        /// <summary>
        /// Constructor with several parameters
        /// </summary>
        public ControllerHotkey(HotkeyEffects effect, Type type, Button button, Direction dir, StickDirection stickdir, Comparator comp, float value = 0f) :
            base()
        {
            // Active is not set here and stays as the base constructor leaves it.
            this.Effect = effect;
            HotkeyType = type;
            HotkeyButton = button;
            HotkeyDirection = dir;
            HotkeyStickDirection = stickdir;
            HotkeyComparator = comp;
            this.Value = value;
        }

        /// <summary>
        /// Check for a trigger
        /// </summary>
        /// <param name="controller">Controller to check the level on</param>
        /// <param name="side">Side the key is assigned to (LeftTrigger or RightTrigger)</param>
        /// <param name="value">value of the trigger</param>
        /// <returns>True, if condition is met, false if not, none for another side</returns>
        public HotkeyResult CheckTrigger(int controller, Direction side, float value)
        {

            // Only a hotkey whose HotkeyDirection equals side answers; any other side gives None,
            // so the caller can tell "not this hotkey" from "condition not met". HotkeyType and
            // HotkeyButton are not checked; the caller decides which Check method applies.
            if (side == HotkeyDirection)
            {
                // With a NaN value every ordered comparison is false, so those cases fall through
                // to None. Equal still returns False, because NaN != Value is true.
                switch (HotkeyComparator)
                {
                    case Comparator.LessThan:
                        if (value < Value)
                            return HotkeyResult.True;
                        if (value >= Value)
                            return HotkeyResult.False;
                        break;
                    case Comparator.GreaterThan:
                        if (value > Value)
                            return HotkeyResult.True;
                        if (value <= Value)
                            return HotkeyResult.False;
                        break;
                    case Comparator.Equal:
                        // Equal needs an exact float match. For example, Value 0 matches only a
                        // trigger at exactly 0.0.
                        if (value == Value)
                            return HotkeyResult.True;
                        if (value != Value)
                            return HotkeyResult.False;
                        break;
                    case Comparator.LessOrEqual:
                        if (value <= Value)
                            return HotkeyResult.True;
                        if (value > Value)
                            return HotkeyResult.False;
                        break;
                    case Comparator.GreaterOrEqual:
                        if (value >= Value)
                            return HotkeyResult.True;
                        if (value < Value)
                            return HotkeyResult.False;
                        break;
                }
            }
            return HotkeyResult.None;
        }

        /// <summary>
        /// Check for a thumb stick
        /// </summary>
        /// <param name="controller">Controller to check the level on</param>
        /// <param name="side">Called from LeftStickX, LeftStickY, RightStickX or RightStickY</param>
        /// <param name="x">current horizontal (X) Value of the stick</param>
        /// <param name="y">current vertical (Y) Value of the stick</param>
        /// <returns>True, if condition is met, false if not, none for another side</returns>
        public HotkeyResult CheckThumbStick(int controller, Direction side, float x, float y)
        {
            // HotkeyDirection names the stick side here. The same field is the trigger side in
            // CheckTrigger and the pad direction in CheckDPad.
            if (side == HotkeyDirection)
            {
                // Only the chosen axis is compared and the other is ignored. Example: Horizontal,
                // GreaterThan, Value 0.5 with x 0.7 and y -1 gives True.
                if (HotkeyStickDirection == StickDirection.Horizontal)
                {
                switch (HotkeyComparator)
                {
                    case Comparator.LessThan:
                        if (x < Value)
                            return HotkeyResult.True;
                        if (x >= Value)
                            return HotkeyResult.False;
                        break;
                    case Comparator.GreaterThan:
                        if (x > Value)
                            return HotkeyResult.True;
                        if (x <= Value)
                            return HotkeyResult.False;
                        break;
                    case Comparator.Equal:
                        if (x == Value)
                            return HotkeyResult.True;
                        if (x != Value)
                            return HotkeyResult.False;
                        break;
                    case Comparator.LessOrEqual:
                        if (x <= Value)
                            return HotkeyResult.True;
                        if (x > Value)
                            return HotkeyResult.False;
                        break;
                    case Comparator.GreaterOrEqual:
                        if (x >= Value)
                            return HotkeyResult.True;
                        if (x < Value)
                            return HotkeyResult.False;
                        break;
                    }
                }
                else if (HotkeyStickDirection == StickDirection.Vertical)
                {
                // The same comparisons as the horizontal branch, applied to y. Any other
                // StickDirection value gives None.
                switch (HotkeyComparator)
                {
                    case Comparator.LessThan:
                        if (y < Value)
                            return HotkeyResult.True;
                        if (y >= Value)
                            return HotkeyResult.False;
                        break;
                    case Comparator.GreaterThan:
                        if (y > Value)
                            return HotkeyResult.True;
                        if (y <= Value)
                            return HotkeyResult.False;
                        break;
                    case Comparator.Equal:
                        if (y == Value)
                            return HotkeyResult.True;
                        if (y != Value)
                            return HotkeyResult.False;
                        break;
                    case Comparator.LessOrEqual:
                        if (y <= Value)
                            return HotkeyResult.True;
                        if (y > Value)
                            return HotkeyResult.False;
                        break;
                    case Comparator.GreaterOrEqual:
                        if (y >= Value)
                            return HotkeyResult.True;
                        if (y < Value)
                            return HotkeyResult.False;
                        break;
                    }
                }
            }
            return HotkeyResult.None;
        }

        /// <summary>
        /// Check for a D-Pad
        /// </summary>
        /// <param name="controller">Controller to check the level on</param>
        /// <param name="dir">Left, Right, Up, Down</param>
        /// <param name="state">Pressed, Released</param>
        /// <returns>True for pressed, false for released, none for nothing happend</returns>
        public HotkeyResult CheckDPad(int controller, Direction dir, ButtonState state)
        {
            // Comparator and Value play no part; only the press state counts.
            if (dir == HotkeyDirection)
            {
                // Any state other than Pressed or Released gives None, as does a different
                // direction.
                if (state == ButtonState.Pressed)
                    return HotkeyResult.True;
                else if (state == ButtonState.Released)
                    return HotkeyResult.False;
            }
            return HotkeyResult.None;
        }

        /// <summary>
        /// Check for a button
        /// </summary>
        /// <param name="controller">Controller to check the level on</param>
        /// <param name="b">The button assigned to this hotkey</param>
        /// <param name="state">Pressed, Released</param>
        /// <returns>True for pressed, false for released, none for nothing happend</returns>
        public HotkeyResult CheckButton(int controller, Button b, ButtonState state)
        {
            // Only the button is matched. Direction, comparator and Value are ignored.
            if (b == HotkeyButton)
            {
                // A state other than Pressed or Released gives None.
                if (state == ButtonState.Pressed)
                    return HotkeyResult.True;
                else if (state == ButtonState.Released)
                    return HotkeyResult.False;
            }
            return HotkeyResult.None;
        }

        /// <summary>
        /// Constructor taking a string; the string is not evaluated
        /// </summary>
        /// <param name="str">String describing the hotkey</param>
        public ControllerHotkey(string str)
        {
            
        }

        /// <summary>
        /// String of this ControllerHotkey
        /// </summary>
        /// <returns>An empty string</returns>
        public override string ToString()
        {
            return "";
        }
    }
}
