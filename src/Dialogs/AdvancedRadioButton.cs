using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace MivoDor.Dialogs
{
    /// <summary>
    /// Holds every button created with this group, across panels, so that checking one unchecks the
    /// rest.
    /// </summary>
    public class AdvancedRadioButtonGroup
    {
        public List<AdvancedRadioButton> mButtons;

        public AdvancedRadioButtonGroup()
        {
            mButtons = new List<AdvancedRadioButton>();
        }
    }

    /// <summary>
    /// Permet de lier les instances des RadioButton présentent sur des pannels différent et donc 
    /// de s'assurer que les radio button cochées se décoche les unes les autres
    /// </summary>
    public class AdvancedRadioButton : RadioButton
    {
        /// <summary>
        /// Static, so the re-entry guard is shared by all groups: while any button handles a
        /// change, every other button skips its handler and raises no CheckedChanged.
        /// </summary>
        public static bool IsChangingChecked = false;
        private AdvancedRadioButtonGroup mGroup;
        private Control ParentWithRB;

        public AdvancedRadioButton(Control parent, AdvancedRadioButtonGroup rbGroup)
        {
            ParentWithRB = parent;
            mGroup = rbGroup;
            // Buttons are only added here and never removed, so the group keeps references to
            // disposed buttons.
            mGroup.mButtons.Add(this);
        }

        protected override void OnCheckedChanged(EventArgs e)
        {
            if (IsChangingChecked)
                return;

            // Setting Checked = false on the other buttons calls OnCheckedChanged again; the guard
            // stops that recursion.
            IsChangingChecked = true;

            // Raised only for the change the user started; changes caused by the group raise no
            // event.
            base.OnCheckedChanged(e);

            // This also runs when the button becomes unchecked, and it clears the other buttons
            // either way.
            foreach (Control control in mGroup.mButtons)
            {
                UncheckRecursiv(control);
            }

            IsChangingChecked = false;
        }

        /// <summary>
        /// A RadioButton other than this one is unchecked and its children are not searched; any
        /// other control is searched through its children.
        /// </summary>
        private void UncheckRecursiv(Control c)
        {
            // Si c est un RadioButton on le decoche sauf si c'est celui qui viens d'être checked
            if (c is RadioButton && c != this)
            {
                (c as RadioButton).Checked = false;
                return;
            }

            // Si on a pas traiter le controle on parcours ses enfants
            foreach (Control ctrl in c.Controls)
            {
                UncheckRecursiv(ctrl);
            }
        }
    }
}
