namespace App
{
    /// <summary>
    /// Tracks the active drawing tool and keeps exactly one toolbar button checked to match.
    /// </summary>
    internal class ModeMenu
    {
        public ModeMenu(MainForm owner)
        {
            this.owner = owner;
            // The pointer tool is the starting mode.
            this.mode = MenuMode.Choice1;
            this.SelectMode(this.mode);
        }

        /// <summary>
        /// All buttons are cleared first, so the old tool's check never remains.
        /// </summary>
        public void SelectMode(ModeMenu.MenuMode mode)
        {
            this.mode = mode;
            this.owner.pointerToolButton.Checked = false;
            this.owner.brushToolButton.Checked = false;
            this.owner.lineToolButton.Checked = false;
            this.owner.rectangleToolButton.Checked = false;
            this.owner.colorPickToolButton.Checked = false;
            this.owner.fillToolButton.Checked = false;
            this.owner.magicWandToolButton.Checked = false;
            this.owner.selectToolButton.Checked = false;
            this.owner.cloneToolButton.Checked = false;
            this.owner.smudgeToolButton.Checked = false;
            // Choice8 has no button, so selecting it leaves every tool button unchecked.
            switch (mode)
            {
            case ModeMenu.MenuMode.Choice1:
                this.owner.pointerToolButton.Checked = true;
                break;
            case ModeMenu.MenuMode.Choice2:
                this.owner.brushToolButton.Checked = true;
                break;
            case ModeMenu.MenuMode.Choice3:
                this.owner.lineToolButton.Checked = true;
                break;
            case ModeMenu.MenuMode.Choice4:
                this.owner.rectangleToolButton.Checked = true;
                break;
            case ModeMenu.MenuMode.Choice5:
                this.owner.colorPickToolButton.Checked = true;
                break;
            case ModeMenu.MenuMode.Choice6:
                this.owner.fillToolButton.Checked = true;
                break;
            case ModeMenu.MenuMode.Choice7:
                this.owner.magicWandToolButton.Checked = true;
                break;
            case ModeMenu.MenuMode.Choice9:
                this.owner.selectToolButton.Checked = true;
                break;
            case ModeMenu.MenuMode.Choice10:
                this.owner.cloneToolButton.Checked = true;
                break;
            case ModeMenu.MenuMode.Choice11:
                this.owner.smudgeToolButton.Checked = true;
                break;
            }
        }

        public ModeMenu.MenuMode GetMode()
        {
            return this.mode;
        }

        private ModeMenu.MenuMode mode;
        
        private MainForm owner;
        
        public enum MenuMode
        {
            Choice1,
            Choice2,
            Choice3,
            Choice4,
            Choice5,
            Choice6,
            Choice7,
            Choice8,
            Choice9,
            Choice10,
            Choice11
        }
    }
}
