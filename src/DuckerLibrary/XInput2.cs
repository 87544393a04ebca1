/*
 * Polls the four XInput controller slots on a background thread about every 5 ms. It compares each
 * new state with the last one and raises events for changed buttons, D-pad directions, sticks and
 * triggers. Polling starts in the constructor. Stop signals a reset event and waits for the thread
 * to finish, and Start can launch a new thread afterwards. Events run on the polling thread.
 */
using System;
using System.Threading;
using SharpDX.XInput;

namespace DuckerLibrary {
	public class XInput2 {
		public XInput2() {
			RunPoll();
		}

		#region XInput Polling
		private Controller _c1 = new Controller(UserIndex.One);
		private Controller _c2 = new Controller(UserIndex.Two);
		private Controller _c3 = new Controller(UserIndex.Three);
		private Controller _c4 = new Controller(UserIndex.Four);
		/// <summary>
		/// Last state seen per slot. Each init flag records whether a first state has been read, so
		/// the first reading only sets this baseline and raises nothing.
		/// </summary>
		private State _c1OldState;
		private State _c2OldState;
		private State _c3OldState;
		private State _c4OldState;
		private bool init1 = false, init2 = false, init3 = false, init4 = false;
		/// <summary>
		/// WaitOne(5) returns false on timeout, which keeps the loop going. After Set it returns
		/// true and the loop ends. The thread then resets the event so a later Start can loop
		/// again.
		/// </summary>
		private ManualResetEvent _terminate = new ManualResetEvent(false);
		public bool Running = false;
		private Thread _thread;
		private void RunPoll() {
			Running = true;
			_thread = new Thread(() => {
				try {
					while (!_terminate.WaitOne(5)) {
						CheckController(_c1, ref _c1OldState, ref init1);
						CheckController(_c2, ref _c2OldState, ref init2);
						CheckController(_c3, ref _c3OldState, ref init3);
						CheckController(_c4, ref _c4OldState, ref init4);
					}
					_terminate.Reset();
				} catch (ObjectDisposedException) {
					Running = false;
				}
			});
			_thread.Start();
		}

		public void Start() {
			if (!Running) {
				RunPoll();
			}
		}
		public void Stop() {
			if (Running) {
				_terminate.Set();
				// Join blocks until the loop has finished, so no event fires after Stop returns.
				_thread.Join();
				Running = false;
			}
		}

		/// <summary>
		/// A disconnected slot is skipped and its baseline is kept. init stays true, so after a
		/// reconnect the first new state is compared with the state from before the disconnect.
		/// </summary>
		private void CheckController(Controller c, ref State oldState, ref bool init) {
			if (c.IsConnected) {
				if (init) {
					State newState = c.GetState();
					// UserIndex.One is 0, so the controller numbers passed to handlers are 1 to 4.
					// For example, UserIndex.Two gives 2.
					CheckAndFire((byte)c.UserIndex + 1, newState, oldState);
					oldState = newState;
				} else {
					oldState = c.GetState();
					init = true;
				}
			}
		}

		private void CheckAndFire(int cNum, State newState, State oldState) {
			CheckButtons(cNum, newState, oldState);
			CheckSliders(cNum, newState, oldState);
		}

		private void CheckButtons(int cNum, State newState, State oldState) {
			foreach (GamepadButtonFlags button in Enum.GetValues(typeof(GamepadButtonFlags))) {
				// Skips the zero None value. It compares only this button's bit in the old and new
				// states, so each changed button fires once per poll. The new bit decides between
				// Pressed and Released.
				if ((short)button != 0 && ((short)newState.Gamepad.Buttons & (short)button) != ((short)oldState.Gamepad.Buttons & (short)button)) {
					ButtonState state = ButtonState.Released;
					if ((newState.Gamepad.Buttons & button) != 0) {
						state = ButtonState.Pressed;
					}
					// D-pad bits go to DPadChanged as directions. Every other button goes to
					// ButtonChanged through FlagToButton.
					switch (button) {
						case GamepadButtonFlags.DPadUp:
						case GamepadButtonFlags.DPadDown:
						case GamepadButtonFlags.DPadLeft:
						case GamepadButtonFlags.DPadRight:
							if (DPadChanged != null) {
								switch (button) {
									case GamepadButtonFlags.DPadUp:
										DPadChanged(cNum, Direction.Up, state);
										break;
									case GamepadButtonFlags.DPadDown:
										DPadChanged(cNum, Direction.Down, state);
										break;
									case GamepadButtonFlags.DPadLeft:
										DPadChanged(cNum, Direction.Left, state);
										break;
									case GamepadButtonFlags.DPadRight:
										DPadChanged(cNum, Direction.Right, state);
										break;
								}
							}
							break;
						default:
							if (ButtonChanged != null) {
								ButtonChanged(cNum, FlagToButton(button), state);
							}
							break;
					}
				}
			}
		}

		private void CheckSliders(int cNum, State newState, State oldState) {
			if (ThumbStickChanged != null) {
				// A change on either axis raises one event carrying both axes, scaled to -1 to 1.
				if (newState.Gamepad.LeftThumbX != oldState.Gamepad.LeftThumbX ||
						newState.Gamepad.LeftThumbY != oldState.Gamepad.LeftThumbY) {

					ThumbStickChanged(cNum, Direction.Left, GetValue(newState.Gamepad.LeftThumbX, short.MinValue, short.MaxValue), GetValue(newState.Gamepad.LeftThumbY, short.MinValue, short.MaxValue));
				}
			}

			if (ThumbStickChanged != null) {
				if (newState.Gamepad.RightThumbX != oldState.Gamepad.RightThumbX ||
						newState.Gamepad.RightThumbY != oldState.Gamepad.RightThumbY) {

					ThumbStickChanged(cNum, Direction.Right, GetValue(newState.Gamepad.RightThumbX, short.MinValue, short.MaxValue), GetValue(newState.Gamepad.RightThumbY, short.MinValue, short.MaxValue));
				}
			}

			if (TriggerChanged != null) {
				if (newState.Gamepad.LeftTrigger != oldState.Gamepad.LeftTrigger) {
					// Trigger bytes 0 to 255 become 0 to 1. For example, 128 gives about 0.502.
					TriggerChanged(cNum, Direction.Left, newState.Gamepad.LeftTrigger / 255.0f);
				}
			}

			if (TriggerChanged != null) {
				if (newState.Gamepad.RightTrigger != oldState.Gamepad.RightTrigger) {
					TriggerChanged(cNum, Direction.Right, newState.Gamepad.RightTrigger / 255.0f);
				}
			}
		}

		/// <summary>
		/// Negative values are divided by 32768 and positive ones by 32767, so both extremes map
		/// exactly to -1 and 1. For example, -32768 gives -1 and 16384 gives about 0.5.
		/// </summary>
		private float GetValue(int o, float min, float max) {
			return o < 0 ? o / (min * -1) : o / max;
		}

		private Button FlagToButton(GamepadButtonFlags flag) {
			// Flags not listed fall through to Guide. CheckButtons sends D-pad flags elsewhere, so
			// those never reach this method from there.
			switch (flag) {
				case GamepadButtonFlags.A:
					return Button.A;
				case GamepadButtonFlags.B:
					return Button.B;
				case GamepadButtonFlags.X:
					return Button.X;
				case GamepadButtonFlags.Y:
					return Button.Y;
				case GamepadButtonFlags.Start:
					return Button.Start;
				case GamepadButtonFlags.Back:
					return Button.Back;
				case GamepadButtonFlags.LeftThumb:
					return Button.LeftStick;
				case GamepadButtonFlags.RightThumb:
					return Button.RightStick;
				case GamepadButtonFlags.LeftShoulder:
					return Button.LeftShoulder;
				case GamepadButtonFlags.RightShoulder:
					return Button.RightShoulder;
				case GamepadButtonFlags.DPadUp:
				case GamepadButtonFlags.DPadDown:
				case GamepadButtonFlags.DPadLeft:
				case GamepadButtonFlags.DPadRight:
				case GamepadButtonFlags.None:
				default:
					return Button.Guide;
			}
		}

		#endregion

		#region Events
		/// <summary>
		/// All four events are raised on the polling thread. Each is null-checked before it is
		/// raised, so one with no handlers is simply skipped.
		/// </summary>
		public event TriggerHandler TriggerChanged;
		public delegate void TriggerHandler(int controller, Direction side, float value);

		public event ThumbStickHandler ThumbStickChanged;
		public delegate void ThumbStickHandler(int controller, Direction stick, float x, float y);

		public event DPadHandler DPadChanged;
		public delegate void DPadHandler(int controller, Direction button, ButtonState state);

		public event ButtonHandler ButtonChanged;
		public delegate void ButtonHandler(int controller, Button button, ButtonState state);

		#endregion
	}
}
