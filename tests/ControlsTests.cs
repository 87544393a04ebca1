using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DuckerLibrary;
using UserControls;
using Xunit;

namespace Ducker.Tests
{
    public class ControlsTests
    {
        // raises a control's input the way WinForms does, through its protected On... method
        private static void Raise(Control c, string method, EventArgs e)
        {
            typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, new object[] { e });
        }

        private static MouseEventArgs Mouse(int x, int y, MouseButtons button = MouseButtons.Left)
        {
            return new MouseEventArgs(button, 1, x, y, 0);
        }

        // a private field, such as a dialog's control, by its name
        internal static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
        }

        [Fact]
        public void HotkeyEditorRecordsKeyChordThenMouseButton()
        {
            var editor = new ControllerHotkeyControl();
            HotkeyControl field = editor.Controls.OfType<HotkeyControl>().Single();

            Raise(field, "OnKeyDown", new KeyEventArgs(Keys.F9 | Keys.Control));
            KeyData kd = editor.GetMouseKeyboardHotkey().Hotkey;
            Assert.Equal(Keys.F9, kd.Key);
            Assert.Equal(Keys.Control, kd.Modifiers);
            Assert.Equal(MouseButtons.None, kd.MouseButtons);

            Raise(field, "OnMouseDown", Mouse(5, 5, MouseButtons.Middle));
            kd = editor.GetMouseKeyboardHotkey().Hotkey;
            Assert.Equal(MouseButtons.Middle, kd.MouseButtons);
            Assert.Equal(Keys.None, kd.Key);
            Assert.Equal(Keys.None, kd.Modifiers);
        }

        // the global hook reports sided modifier keys, so a bare modifier must be recorded with
        // its side, read from the key message: Windows' lParam, or Mono's under X11 (X key codes)
        [Theory]
        [InlineData(Keys.ControlKey, 0x001D0001L, 0x41250001L, Keys.LControlKey)]
        [InlineData(Keys.ControlKey, 0x011D0001L, 0x41690001L, Keys.RControlKey)]
        [InlineData(Keys.Menu, 0x20380001L, 0x61400001L, Keys.LMenu)]
        [InlineData(Keys.Menu, 0x21380001L, 0x616C0001L, Keys.RMenu)]
        [InlineData(Keys.ShiftKey, 0x002A0001L, 0x40320001L, Keys.LShiftKey)]
        [InlineData(Keys.ShiftKey, 0x00360001L, 0x403E0001L, Keys.RShiftKey)]
        public void BareModifierIsRecordedWithItsSide(Keys key, long windowsLParam, long x11LParam, Keys recorded)
        {
            var field = new HotkeyControl();
            long lParam = Environment.OSVersion.Platform == PlatformID.Unix ? x11LParam : windowsLParam;
            Message m = Message.Create(IntPtr.Zero, 0x0100, (IntPtr)(int)key, (IntPtr)lParam);
            typeof(Control).GetMethod("ProcessKeyEventArgs", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(field, new object[] { m });

            Assert.Equal(recorded, field.Hotkey.Hotkey.Key);
            Assert.Equal(Keys.None, field.Hotkey.Hotkey.Modifiers);
        }

        // an editor given only a keyboard or mouse hotkey has no controller hotkey to switch on or off
        [Fact]
        public void HotkeyEditorWithoutControllerHotkeySwitchesSourceBothWays()
        {
            var editor = new ControllerHotkeyControl();
            var hotkey = new MouseKeyboardHotkey();
            editor.SetHotkey(hotkey);
            ComboBox source = editor.Controls.OfType<ComboBox>().Single(c => c.Name == "comboBox_Source");

            source.SelectedItem = HotkeySource.Controller.ToString();
            Assert.False(hotkey.Active);
            source.SelectedItem = HotkeySource.KeyboardOrMouse.ToString();
            Assert.True(hotkey.Active);
        }

        // the swap list edits the hotkey of the chosen source, and a switch leaves each hotkey its own list
        [Fact]
        public void SwapTemplateListEditsTheChosenSourcesHotkeyAndKeepsTheOthersList()
        {
            var set = new Settings(true);
            set.TemplateDictionary["one"] = new List<TemplateDASC>();
            set.TemplateDictionary["two"] = new List<TemplateDASC>();
            var controller = new ControllerHotkey { Effect = HotkeyEffects.SwapTemplate, Templates = new List<string> { "two" } };
            var editor = new ControllerHotkeyControl();
            editor.SetSettings(set);
            editor.SetHotkey(controller);
            ComboBox source = editor.Controls.OfType<ComboBox>().Single(c => c.Name == "comboBox_Source");
            ProfileSelectorList list = editor.Controls.OfType<ProfileSelectorList>().Single();

            source.SelectedItem = HotkeySource.KeyboardOrMouse.ToString();
            list.AddCombobox("one");
            typeof(ComboBox).GetMethod("OnSelectionChangeCommitted", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(list.Controls.OfType<ComboBox>().Single(), new object[] { EventArgs.Empty });
            Assert.Equal(new[] { "one" }, editor.GetMouseKeyboardHotkey().Templates);

            source.SelectedItem = HotkeySource.Controller.ToString();
            Assert.Equal(new[] { "two" }, controller.Templates);
            Assert.Equal(new[] { "one" }, editor.GetMouseKeyboardHotkey().Templates);
        }

        [Fact]
        public void TemplateListMadeFromADictionaryDeletesTheChosenTemplate()
        {
            var dictionary = new Dictionary<string, List<TemplateDASC>> { ["one"] = new List<TemplateDASC>(), ["two"] = new List<TemplateDASC>() };
            var settings = new TemplateSettings("one", dictionary);
            ListBox list = settings.Controls.OfType<ListBox>().Single();

            list.SelectedIndex = 1;
            Raise(settings.Controls.OfType<System.Windows.Forms.Button>().Single(), "OnClick", EventArgs.Empty);
            Assert.Equal(new[] { "two" }, settings.ToRemove());
            Assert.Single(list.Items);
        }

        // a knob set from code shows its new value
        [Fact]
        public void KnobSetFromCodeIsRepainted()
        {
            using (var form = new Form())
            {
                var knob = new RotaryButton();
                form.Controls.Add(knob);
                form.Show();
                int invalidated = 0;
                knob.Invalidated += (s, e) => invalidated++;
                knob.Value = 900;
                Assert.True(invalidated > 0);
            }
        }

        // a bar squeezed to no width (a minimized window) draws its gradient again once it is back
        [Fact]
        public void PeakBarGradientIsBackAfterTheBarHadNoWidth()
        {
            var bar = new PeakBar { Type = PeakBar.BarType.Gradient, Size = new Size(100, 10) };
            bar.Width = 0;
            bar.Width = 100;
            using (var bm = new Bitmap(100, 10))
            {
                using (Graphics g = Graphics.FromImage(bm))
                    bar.Draw(g, 1f);
                Color right = bm.GetPixel(95, 5);
                Assert.True(right.R > 200 && right.G < 60, right.ToString());
            }
        }

        [Fact]
        public void TriggerSliderMovesThresholdAndSecondThumbOnlyWhenDynamic()
        {
            var template = new TemplateDASC { DisplayName = "t", TriggerThreshold = 0.2f, DynamicThreshold = 0.3f };
            var trigger = new Trigger(template);
            CustomTrackBar slider = trigger.Controls.OfType<CustomTrackBar>().Single();

            // one thumb: a press at the far right moves the trigger threshold even though the
            // hidden second thumb (0.3) is nearer than the first (0.2)
            Raise(slider, "OnMouseDown", Mouse(slider.Width, 5));
            Raise(slider, "OnMouseUp", Mouse(slider.Width, 5));
            Assert.Equal(1f, template.TriggerThreshold);
            Assert.Equal(0.3f, template.DynamicThreshold);

            template.DynamicOn = true;
            trigger.setPeak();
            Raise(slider, "OnMouseDown", Mouse(0, 5));
            Raise(slider, "OnMouseUp", Mouse(0, 5));
            Assert.Equal(0f, template.DynamicThreshold);
            Assert.Equal(1f, template.TriggerThreshold);
        }

        [Fact]
        public void CoefficientEditReachesFilterAndLeavesOldListForCancel()
        {
            var filter = new PeakFilter(true);
            var old = filter.InputCoefficients;
            var oldValues = old.ToList();
            var control = new PeakSmoothingControl();
            int changed = 0;
            control.Changed += s => changed++;
            control.SetFilter(filter);
            Assert.Equal(oldValues.Count, control.Controls.OfType<CoefficientBar>().Count());

            // a click at the bottom of the second bar sets that coefficient to -1
            CoefficientBar bar = control.Controls.OfType<CoefficientBar>().ElementAt(1);
            Raise(bar, "OnMouseClick", Mouse(2, bar.ClientSize.Height));

            Assert.Equal(-1f, filter.InputCoefficients[1]);
            Assert.Equal(-1f, control.GetInputCoefficients()[1]);
            Assert.Equal(oldValues, old);
            Assert.Equal(1, changed);
        }

        // the settings of an entry that waits for its source edit its template entry; closed without
        // Confirm, the dialog gives the entry back as it was
        [Fact]
        public void WaitingTriggerSettingsClosedWithoutConfirmAreUndone()
        {
            var filter = new PeakFilter(true);
            var template = new TemplateDASC { DisplayName = "t", TriggerThreshold = 0.5f, Multiplier = filter.Multiplier, InputCoefficients = filter.InputCoefficients, OutputCoefficients = filter.OutputCoefficients };
            using (var dialog = new SelviTec.NewTrigger(new Trigger(template)))
            {
                dialog.Show();
                Field<CheckBox>(dialog, "checkBoxDynamic").Checked = true;
                Field<TabPage>(dialog, "tabPage4").Controls.OfType<CheckBox>().Last().Checked = true;
                Assert.True(template.DynamicOn);
                Assert.Equal(new[] { "SessionIdentifier", "ProcessName" }, template.IDType);
                dialog.Close();
            }
            Assert.False(template.DynamicOn);
            Assert.Equal(new[] { "SessionIdentifier" }, template.IDType);
        }

        [Fact]
        public void DuckingHandleDragStoresSharesAndStopsAtNeighbouringBoundary()
        {
            var function = new DuckFunction(false) { AttackLength = 0.2f, SustainLength = 0.3f, ReleaseLength = 0.5f };
            var box = new ASRbox { Size = new System.Drawing.Size(465, 240) };
            box.Function = function;

            // a press in the right part of the curve takes the sustain/release boundary (at 0.5)
            Raise(box, "OnMouseDown", Mouse(250, 100));
            Raise(box, "OnMouseMove", Mouse(10000, 10000));
            Assert.Equal(0.2, function.AttackLength, 4);
            Assert.Equal(0.8, function.SustainLength, 4);
            Assert.Equal(0.0, function.ReleaseLength, 4);
            Assert.Equal(0f, function.DuckPercent);

            // dragged past the attack boundary (0.2) it stops there rather than crossing it
            Raise(box, "OnMouseMove", Mouse(-10000, -10000));
            Raise(box, "OnMouseUp", Mouse(-10000, -10000));
            Assert.Equal(0.2, function.AttackLength, 4);
            Assert.Equal(0.0, function.SustainLength, 4);
            Assert.Equal(0.8, function.ReleaseLength, 4);
            Assert.Equal(1f, function.DuckPercent);
        }

        // the main window hosts each list at 340x330 and fills it with the default template before it is
        // shown: with more triggers than fit, the scroll bar lies inside the list, and the last entry,
        // scrolled to, shows its whole slider and buttons
        [Fact]
        public void FullTriggerListKeepsScrollBarAndLastEntryInside()
        {
            using (var form = new Form { ClientSize = new Size(700, 560) })
            {
                var list = new TriggerList { Location = new Point(8, 70), Size = new Size(340, 330) };
                form.Controls.Add(list);
                var template = new TemplateDASC { DisplayName = "last", TriggerThreshold = 0.5f };
                for (int i = 0; i < 4; i++)
                    list.addTrigger(new Trigger(new TemplateDASC { DisplayName = "t" + i }));
                list.addTrigger(new Trigger(template));
                form.Show();
                VScrollBar bar = list.Controls.OfType<VScrollBar>().Single();
                bar.Value = bar.Maximum - bar.LargeChange + 1;

                Trigger last = (Trigger)list._controlList.Last();
                Rectangle shown = list.RectangleToClient(last.RectangleToScreen(last.ClientRectangle));
                Assert.True(bar.Visible && list.ClientRectangle.Contains(bar.Bounds));
                Assert.True(shown.Bottom <= list.ClientSize.Height && shown.Right <= bar.Left);
                Assert.All(last.Controls.Cast<Control>().Where(c => c.Visible), c => Assert.True(last.ClientRectangle.Contains(c.Bounds), c.Name));

                // a press at the entry's right edge sets the threshold to 1
                CustomTrackBar slider = last.Controls.OfType<CustomTrackBar>().Single();
                Raise(slider, "OnMouseDown", Mouse(last.ClientSize.Width - 1 - slider.Left, 5));
                Raise(slider, "OnMouseUp", Mouse(last.ClientSize.Width - 1 - slider.Left, 5));
                Assert.Equal(1f, template.TriggerThreshold);
            }
        }
    }
}
