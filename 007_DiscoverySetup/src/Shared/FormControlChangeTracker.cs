// Setup forms' helper (007, 030): notes whether the user changed any input control of a form since
// the last save, so closing the form can offer to save.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace DiscoverySetup
{
    public class FormControlChangeTracker
    {
        private readonly List<string> _excluded;

        public bool IsDirty { get; set; }

        /// <summary>
        /// Watches every input control of the form, at any depth, except those whose Name is in
        /// excludedControls.
        /// </summary>
        public FormControlChangeTracker(Form form, List<string> excludedControls)
        {
            _excluded = excludedControls ?? new List<string>();
            Track(form.Controls);
        }

        public void SetAsClean()
        {
            IsDirty = false;
        }

        private void Track(Control.ControlCollection controls)
        {
            foreach (Control c in controls)
            {
                if (!_excluded.Contains(c.Name))
                {
                    if (c is TextBoxBase)
                        c.TextChanged += Changed;
                    else if (c is ComboBox)
                    {
                        ((ComboBox)c).SelectedIndexChanged += Changed;
                        c.TextChanged += Changed;
                    }
                    else if (c is CheckBox)
                        ((CheckBox)c).CheckedChanged += Changed;
                    else if (c is RadioButton)
                        ((RadioButton)c).CheckedChanged += Changed;
                    else if (c is CheckedListBox)
                        ((CheckedListBox)c).ItemCheck += (s, e) => IsDirty = true;
                    else if (c is DataGridView)
                        ((DataGridView)c).CellValueChanged += (s, e) => IsDirty = true;
                }

                if (c.HasChildren)
                    Track(c.Controls);
            }
        }

        private void Changed(object sender, EventArgs e)
        {
            IsDirty = true;
        }
    }
}
