/*
 * Carries an immutable CommandType value as event data for a button click.
 */
using System;

namespace FenmeVex.View
{
    public class ButtonClickEventArgs : EventArgs
    {
        public CommandType CommandType { get; private set; }

        public ButtonClickEventArgs(CommandType commandType)
        {
            CommandType = commandType;
        }
    }
}
