/*
 * Delegate type that takes a uint id, a native buffer pointer and a length, and returns an int.
 */
using System;

namespace CyleMex.Blackbox
{
    public delegate int GetLanguageString(uint id, IntPtr buffer, int length);
}
