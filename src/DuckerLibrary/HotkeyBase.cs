/*
 * Holds one hotkey binding's options (active flag, effect, target template) and steps through a
 * list of template names in a cycle.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DuckerLibrary
{
    public class HotkeyBase
    {
        public bool Active
        {
            get;
            set;
        } = true;

        public HotkeyEffects Effect { get; set; } = HotkeyEffects.Duck;

        private int templateIndex = -1;
        public List<string> Templates { get; set; } = new List<string>();

        public string SwapTemplate { get; set; }

        /// <summary>
        /// The first call starts just after current's position, wrapping to the start, or at 0 if
        /// current is not in the list. Later calls step on from the stored index and ignore
        /// current. Templates [A, B, C] with current B give C, then A on the next call. An empty
        /// list gives "".
        /// </summary>
        public string NextTemplate(string current)
        {
            if (templateIndex == -1)
            {
                if (Templates.Count > 0)
                {
                    if (Templates.Contains(current))
                    {
                        templateIndex = Templates.IndexOf(current) + 1;
                        if (templateIndex >= Templates.Count)
                        {
                            templateIndex = 0;
                        }
                    }
                    else
                    {
                        templateIndex = 0;
                    }
                }
            }
            else
            {
                templateIndex++;
                if (templateIndex >= Templates.Count)
                {
                    templateIndex = 0;
                }
            }

           

            string result = "";
            if (templateIndex >= 0 && templateIndex < Templates.Count)
            {
                result = Templates[templateIndex];
            }

            return result;
        }
    }
}
