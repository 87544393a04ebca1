/*
 * Keeps the Trigger rows inside a scrolling UserControlList and routes their peak refreshes,
 * additions and removals. When a live trigger arrives whose Identifier matches an existing
 * template row, its source is attached to that row instead of a new one being added. Each added
 * row's Removed event takes it back out of the list.
 */
using System.Windows.Forms;
using System.Linq;
using System;

namespace UserControls
{
    public partial class TriggerList : UserControlList
    {
        public TriggerList() 
        { 
            InitializeComponent();
        }
        /// <summary>
        /// Each row's failure is logged and skipped, so one bad row does not stop the rest from
        /// refreshing.
        /// </summary>
        public void setPeaks()
        {
            foreach(Trigger t in _controlList)
            {
                try
                {
                    t.setPeak();
                }
                catch(Exception ex)
                {
                    Logger.Log.AddEntry("TriggerList setPeaks: " + ex.Message);
                }
            }
        }

        public void addTrigger(Trigger t)
        {
            if (t.IsTemplate)
            {
                AddTriggerBase(t);
            }
            else
            {
                // Every entry in _controlList is assumed to be a Trigger. Only template rows are
                // searched, so a second live trigger with the same Identifier gets its own row.
                UserControl realt = _controlList.FirstOrDefault(a => ((a as Trigger).Identifier == t.Identifier && (a as Trigger).IsTemplate));
                Trigger tg = null;
                if (realt != null)
                {
                    tg = realt as Trigger;
                }
                if (tg == null)
                {
                    AddTriggerBase(t);
                }
                else if (tg != null && tg.IsTemplate)
                {
                    tg.SetSource(t.Source);
                }
            }
        }

        /// <summary>
        /// Subscribing to Removed before adding lets Trigger.Remove take the row out of the list.
        /// </summary>
        void AddTriggerBase(Trigger t)
        {
            t.Removed += t_Removed;
            
            AddControl(t);
            Logger.Log.AddEntry("Trigger added: " + t.TriggerName);
        }

        public void ClearTriggers()
        {
            // Each Remove raises Removed, and t_Removed deletes the row from _controlList. The i--
            // then keeps i at 0, so index 0 is removed until the list is empty.
            for (int i = 0; i < _controlList.Count; i++)
            {
                (_controlList[i] as Trigger).Remove();
                i--;
            }
            Logger.Log.AddEntry("Triggers cleared.");
            CheckScrollBarVisibility();
            CheckControlWidth();
            this.Invalidate();
        }

        void t_Removed(object sender)
        {
            Trigger t = sender as Trigger;
            RemoveControl(t);
            Logger.Log.AddEntry("Trigger removed: " + t.TriggerName);
        }
    }
}
