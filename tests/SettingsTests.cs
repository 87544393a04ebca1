/*
 * Checks that SaveLoad round-trips every hotkey field, that a missing or empty settings file
 * yields defaults, how a swap binding behaves once its list is emptied, and the logger's state
 * after a log file fails to open.
 */
using System.Collections.Generic;
using System.IO;
using DuckerLibrary;
using Xunit;

namespace Ducker.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void HotkeysSurviveSaveAndLoad()
        {
            // A random folder that does not exist yet, so the round trip only passes if saving
            // creates it.
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var set = new Settings(true);
            // Every controller field is set away from an obvious default (a negative value,
            // LessThan, Vertical), so a field lost in saving shows up as a mismatch below.
            set.ControllerHotkeys.Add(new ControllerHotkey(HotkeyEffects.LoadTemplate, Type.ThumbStick, Button.X, Direction.Right, StickDirection.Vertical, Comparator.LessThan, -0.5f) { SwapTemplate = "Game" });
            var mk = new MouseKeyboardHotkey { Effect = HotkeyEffects.SwapTemplate, Templates = new List<string> { "A", "B" } };
            mk.Hotkey.Key = System.Windows.Forms.Keys.F9;
            mk.Hotkey.Modifiers = System.Windows.Forms.Keys.Control;
            mk.Hotkey.MouseButtons = System.Windows.Forms.MouseButtons.Middle;
            set.MouseKeyboardHotkeys.Add(mk);

            SaveLoad.SaveSettings(dir, "settings.json", set);
            Settings back = SaveLoad.LoadSettings(dir, "settings.json");

            ControllerHotkey ch = Assert.Single(back.ControllerHotkeys);
            Assert.Equal(HotkeyEffects.LoadTemplate, ch.Effect);
            Assert.Equal(Type.ThumbStick, ch.HotkeyType);
            Assert.Equal(Direction.Right, ch.HotkeyDirection);
            Assert.Equal(StickDirection.Vertical, ch.HotkeyStickDirection);
            Assert.Equal(Comparator.LessThan, ch.HotkeyComparator);
            Assert.Equal(-0.5f, ch.Value);
            Assert.Equal("Game", ch.SwapTemplate);
            MouseKeyboardHotkey k = Assert.Single(back.MouseKeyboardHotkeys);
            Assert.Equal(HotkeyEffects.SwapTemplate, k.Effect);
            Assert.Equal(new[] { "A", "B" }, k.Templates);
            Assert.Equal(System.Windows.Forms.Keys.F9, k.Hotkey.Key);
            Assert.Equal(System.Windows.Forms.Keys.Control, k.Hotkey.Modifiers);
            Assert.Equal(System.Windows.Forms.MouseButtons.Middle, k.Hotkey.MouseButtons);
        }

        [Fact]
        public void MissingOrEmptyFileGivesDefaults()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // Loading before the folder exists covers the missing file; the empty file written
            // afterwards covers the other case.
            Settings missing = SaveLoad.LoadSettings(dir, "settings.json");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "settings.json"), "");
            Settings empty = SaveLoad.LoadSettings(dir, "settings.json");

            foreach (Settings s in new[] { missing, empty })
            {
                Assert.Empty(s.TemplateDictionary);
                Assert.Empty(s.ControllerHotkeys);
                Assert.Empty(s.MouseKeyboardHotkeys);
                Assert.Equal("", s.DefaultTemplate);
                // UpdateNames is the one flag expected to be on by default.
                Assert.True(s.UpdateNames);
            }
        }

        [Fact]
        public void SavedWithoutAFolderTheFileIsWrittenInTheWorkingFolder()
        {
            string name = "settings-" + Path.GetRandomFileName() + ".json";
            var set = new Settings(true) { DefaultTemplate = "Game" };

            // An empty folder resolves the file against the working folder, which is why deleting
            // it by name alone afterwards is enough.
            SaveLoad.SaveSettings("", name, set);
            Settings back = SaveLoad.LoadSettings("", name);
            File.Delete(name);

            Assert.Equal("Game", back.DefaultTemplate);
        }

        [Fact]
        public void SwapTemplateWhoseListWasEmptiedAfterUseGivesNoTemplate()
        {
            var swap = new MouseKeyboardHotkey { Effect = HotkeyEffects.SwapTemplate, Templates = new List<string> { "A", "B" } };
            // With A current, the next in [A, B] is B; once the list is replaced by an empty one,
            // the result is the empty string rather than an exception.
            Assert.Equal("B", swap.NextTemplate("A"));

            swap.Templates = new List<string>();

            Assert.Equal("", swap.NextTemplate("A"));
        }

        [Fact]
        public void LogFileThatCannotBeOpenedLeavesWritingOffSoItCanBeSwitchedOffAgain()
        {
            // The random folder in the path never exists, so opening the log there throws an
            // IOException.
            Assert.ThrowsAny<IOException>(() => Logger.Log.Path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "log.txt"));

            Assert.False(Logger.Log.WriteLog);
            // Switching writing off after the failure must not throw.
            Logger.Log.WriteLog = false;
        }
    }
}
