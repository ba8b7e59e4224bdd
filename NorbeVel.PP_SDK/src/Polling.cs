using System;

namespace NorbeVel.PP_SDK
{
    /// <summary>
    /// Types of polled items. B, I, D and R are the controller's variable type codes and index
    /// PP_Interface.noOfVar; P, BP and J are position variable types.
    /// </summary>
    public enum PollType
    {
        B,
        I,
        D,
        R,
        P,
        BP,
        J,
        IO,
        Position,
        Input
    }

    public struct StateInfo
    {
        public PollType type;
        public uint adr;
        public double value;
    }

    /// <summary>
    /// Called when a watched value changed; the watcher reads its values with Input.GetPollResults(itself).
    /// </summary>
    public delegate void PollDelegate();
}
