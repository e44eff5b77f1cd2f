using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace GameStateManagement
{
    /// <summary>
    /// A pointer that points to an entry in a <see cref="IList&lt;MenuEntry&gt;"/> that is available to the current controlling player
    /// </summary>
    internal class MenuEntryPointer
    {
        /// <summary>
        /// This is the same list instance the owning screen fills, not a copy.
        /// </summary>
        private IList<MenuEntry> menuEntries;
        private int selectedEntry;
        private bool existsEnabledEntry;
        private PlayerIndex? controllingPlayer;

        /// <summary>
        /// Creates a new instance of the <see cref="MenuEntryPointer"/> type
        /// </summary>
        /// <param name="menuEntries">A reference to the list to point into</param>
        public MenuEntryPointer(IList<MenuEntry> menuEntries)
        {
            this.menuEntries = menuEntries;
        }

        /// <summary>
        /// Updates the availability of pointed-to entries in the menu
        /// </summary>
        /// <param name="controllingPlayer">The player for which the pointer is pointing around</param>
        public void Update(PlayerIndex? controllingPlayer)
        {
            this.controllingPlayer = controllingPlayer;
            // This is recomputed on every call. Without it, GotoNext and GotoPrev would loop
            // forever when no entry is available.
            existsEnabledEntry = false;

            foreach (MenuEntry menuEntry in menuEntries)
            {
                if (menuEntry.IsAvailable(controllingPlayer))
                {
                    existsEnabledEntry = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the currently pointed to menu-entry is available to the current controlling player.
        /// </summary>
        public bool IsValid
        {
            get
            {
                // The index can rest on an unavailable entry, for example at start-up or after the
                // trial state changed.
                return
                    selectedEntry >= 0 && selectedEntry < this.menuEntries.Count &&
                    this.menuEntries[selectedEntry].IsAvailable(controllingPlayer);
            }
        }

        /// <summary>
        /// Gets the index of the current menu entry
        /// </summary>
        public int CurrentIndex
        {
            get { return this.selectedEntry; }
        }

        /// <summary>
        /// Gets the entry pointed at.
        /// </summary>
        public MenuEntry CurrentEntry
        {
            // There is no bounds check here, so callers test IsValid first.
            get { return this.menuEntries[selectedEntry]; }
        }

        /// <summary>
        /// Navigates to next available entry. Entries will wrap around, so navigating to the next entry when
        /// the last one is selected, will point the pointer to the first entry.
        /// </summary>
        public void GotoNext()
        {
            // The do-while below only ends on an available entry. This guard stops it spinning
            // when there is none.
            if (!existsEnabledEntry)
                return;

            // The search starts one past the current index. If only the current entry is
            // available, it returns to that entry after a full lap.
            do
            {
                // If we(/they) are moving inside the bounds of the array, it will always be the "next" one (duh!)
                this.selectedEntry++;
            
                // ... we just need to wrap it around if we hit the end of the list
                if (this.selectedEntry >= this.menuEntries.Count)
                    this.selectedEntry = 0;
            } while (!this.menuEntries[selectedEntry].IsAvailable(this.controllingPlayer));
        }

        /// <summary>
        /// Navigates to previous available entry. Entries will wrap around, so navigating to the previous entry when
        /// the first one is selected, will point the pointer to the last entry.
        /// </summary>
        public void GotoPrev()
        {
            if (!existsEnabledEntry)
                return;
            
            do
            {
                // If we(/they) are moving inside the bounds of the array, it will always be the "prev" one (duh!)
                this.selectedEntry--;

                // ... we just need to wrap it around if we hit the end of the list
                if (this.selectedEntry < 0)
                    this.selectedEntry = this.menuEntries.Count - 1;
            } while (!this.menuEntries[selectedEntry].IsAvailable(this.controllingPlayer));
        }
    }
}
