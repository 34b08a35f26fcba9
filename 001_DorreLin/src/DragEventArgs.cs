using System;

namespace DorreLin
{
    public class DragEventArgs: EventArgs
    {
        /// <summary>
        /// Anyone can read this, but only code in this assembly can reassign it.
        /// </summary>
        public SNKCmd SNKCmd { get; internal set; }

        public DragEventArgs(SNKCmd sNKCmd)
        {
            this.SNKCmd = sNKCmd;
        }
    }
}
