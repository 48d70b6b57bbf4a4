/*
 * Keeps the current drawing tool for the main form and mirrors it onto the form's ten tool
 * buttons. For every mode except Unassigned exactly one button ends up checked. The constructor
 * selects Pointer, so the buttons are in sync as soon as the menu exists. Callers then change the
 * mode through SelectMode and read it with GetMode.
 */
namespace App
{
    internal class ModeMenu
    {
        /// <summary>
        /// The owner's tool buttons must already exist, because the constructor's SelectMode call
        /// writes to all of them.
        /// </summary>
        public ModeMenu(MainForm owner)
        {
            this.owner = owner;
            this.mode = MenuMode.Pointer;
            this.SelectMode(this.mode);
        }

        public void SelectMode(ModeMenu.MenuMode mode)
        {
            // Every button is cleared first so that the previously checked one is unchecked before
            // the new one is set.
            this.mode = mode;
            this.owner.pointerToolButton.Checked = false;
            this.owner.arcToolButton.Checked = false;
            this.owner.rectangleToolButton.Checked = false;
            this.owner.ellipseToolButton.Checked = false;
            this.owner.colorPickToolButton.Checked = false;
            this.owner.fillToolButton.Checked = false;
            this.owner.outlineFillToolButton.Checked = false;
            this.owner.selectToolButton.Checked = false;
            this.owner.replaceColorToolButton.Checked = false;
            this.owner.smudgeToolButton.Checked = false;
            // Unassigned has no button, so selecting it leaves every tool button unchecked.
            switch (mode)
            {
            case ModeMenu.MenuMode.Pointer:
                this.owner.pointerToolButton.Checked = true;
                break;
            case ModeMenu.MenuMode.Arc:
                this.owner.arcToolButton.Checked = true;
                break;
            case ModeMenu.MenuMode.Rectangle:
                this.owner.rectangleToolButton.Checked = true;
                break;
            case ModeMenu.MenuMode.Ellipse:
                this.owner.ellipseToolButton.Checked = true;
                break;
            case ModeMenu.MenuMode.ColorPick:
                this.owner.colorPickToolButton.Checked = true;
                break;
            case ModeMenu.MenuMode.Fill:
                this.owner.fillToolButton.Checked = true;
                break;
            case ModeMenu.MenuMode.OutlineFill:
                this.owner.outlineFillToolButton.Checked = true;
                break;
            case ModeMenu.MenuMode.Select:
                this.owner.selectToolButton.Checked = true;
                break;
            case ModeMenu.MenuMode.ReplaceColor:
                this.owner.replaceColorToolButton.Checked = true;
                break;
            case ModeMenu.MenuMode.Smudge:
                this.owner.smudgeToolButton.Checked = true;
                break;
            }
        }

        /// <summary>
        /// This returns the mode last passed to SelectMode; no button state is read back.
        /// </summary>
        public ModeMenu.MenuMode GetMode()
        {
            return this.mode;
        }

        private ModeMenu.MenuMode mode;
        
        private MainForm owner;
        
        /// <summary>
        /// Values are positional, and Unassigned sits between OutlineFill and Select, so Select is
        /// 8 and Smudge is 10. Inserting or reordering members changes any stored numeric modes.
        /// </summary>
        public enum MenuMode
        {
            Pointer,
            Arc,
            Rectangle,
            Ellipse,
            ColorPick,
            Fill,
            OutlineFill,
            Unassigned,
            Select,
            ReplaceColor,
            Smudge
        }
    }
}
