/*
 * Event data carrying a settable ad unit id string.
 */
using System;
namespace Snow.Utils
{
    public class ADEventArgs : EventArgs
    {
        public ADEventArgs()
        {
        }

        public string UnitId
        {
            get; set;
        }
    }
}
