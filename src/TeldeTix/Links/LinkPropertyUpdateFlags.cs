/*
 * Bit flags that can be combined; All is 7, the OR of Label 1, Data 2 and Result 4.
 */
using System;

namespace TeldeTix.Links
{
    [Flags]
    public enum LinkPropertyUpdateFlags
    {
        Label  = 1 << 0,
        Data   = 1 << 1,
        Result = 1 << 2,
        All    = Label | Data | Result
    }
}
