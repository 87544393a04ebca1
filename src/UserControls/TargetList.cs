/*
 * Keeps a scrolling list of Target controls, built on UserControlList, and routes add, remove,
 * clear and per-tick updates to them. A non-template target whose Identifier matches a template
 * already in the list is not added; the template takes its Source instead. Every target added here
 * has its Removed event wired to t_Removed, so calling Remove on a target is what takes it out of
 * the list and writes the log entry.
 */
using System.Linq;
using System.Windows.Forms;

namespace UserControls
{
    public class TargetList : UserControlList
    {
        private System.ComponentModel.IContainer components = null;

        public TargetList()
        {
            InitializeComponent();
        }

        public int Count
        {
            get => _controlList.Count;
        }

        /// <summary>
        /// Calls Tick on each target in list order; every entry is cast to Target, so the list is
        /// expected to hold only Target controls.
        /// </summary>
        public void setVolumes()
        {
            foreach (UserControl c in _controlList)
            {
                (c as Target).Tick();
            }
        }


        public void removeTarget(string id)
        {
            // Only the first target with this Identifier is removed, and nothing happens when none
            // matches.
            UserControl found = _controlList.FirstOrDefault(a => ((a as Target).Identifier == id));
            if (found != null)
                (found as Target).Remove();
        }

        public void addTarget(Target t)
        {
            if (t.IsTemplate)
            {
                AddTargetBase(t);
                return;
            }

            // Only templates are matched here, so a second non-template with the same Identifier
            // is added as its own entry.
            UserControl c = _controlList.FirstOrDefault(
                a => ((a as Target).Identifier == t.Identifier && (a as Target).IsTemplate));

            Target foundTarget = null;
            if (c != null)
                foundTarget = c as Target;
            if (foundTarget == null)
            {
                AddTargetBase(t);
                return;
            }

            // The incoming target t itself is never added in this case; only its Source is handed
            // to the template.
            if (foundTarget != null && foundTarget.IsTemplate)
                foundTarget.SetSource(t.Source);
        }

        private void AddTargetBase(Target t)
        {
            t.Removed += t_Removed;
            AddControl(t);
            Logger.Log.AddEntry("Target added: " + t.TargetName);
        }

        public void RemoveNonTargets()
        {
            for (int i = 0; i < _controlList.Count; i++)
            {
                if (!(_controlList[i] as Target).IsTarget)
                {
                    (_controlList[i] as Target).Remove();
                    // Stepping back keeps the same index under test, since the entry removed
                    // through t_Removed lets the next one move into this slot.
                    i--;
                }
            }
        }


        public void ClearTargets()
        {
            // The i-- then i++ leaves i at 0, so each pass removes whatever target is first, and
            // the loop ends once Count reaches zero.
            for (int i = 0; i < _controlList.Count; i--, i++)
            {
                (_controlList[i] as Target).Remove();
            }

            Logger.Log.AddEntry("Targets cleared.");
            // Scroll bar, width and locations are refreshed once after all removals rather than
            // per target.
            CheckScrollBarVisibility();
            CheckControlWidth();
            SetControlLocations();
        }

        private void t_Removed(object sender)
        {
            Target t = sender as Target;
            RemoveControl(t);
            Logger.Log.AddEntry("Target removed: " + t.TargetName);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "TargetList";
            this.ScrollBarVisible = true;
            this.ResumeLayout(false);
        }
    }
}
