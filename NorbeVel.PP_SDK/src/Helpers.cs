/*
 * Supplies an empty Form subclass as the screen base, performance-counter calls answered with
 * Stopwatch's ticks per second and current tick count, and a plain int.TryParse wrapper.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace NorbeVel.PP_SDK
{
    /// <summary>
    /// Base of the pendant screens; Input.CloseFormRequest closes them.
    /// </summary>
    public class FormBase : Form
    {
    }

    public static class Global
    {
        public static void QueryPerformanceFrequency(ref long frequency)
        {
            // Dividing the difference of two counter readings by this gives seconds.
            frequency = Stopwatch.Frequency;
        }

        public static void QueryPerformanceCounter(ref long count)
        {
            count = Stopwatch.GetTimestamp();
        }
    }

    public static class VelronixHelper
    {
        public static bool TryParse(string s, out int result)
        {
            return int.TryParse(s, out result);
        }
    }
}
