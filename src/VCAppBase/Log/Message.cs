using System;

namespace Fentevia.VCAppBase.Log
{
    /// <summary>
    /// Value type, so copies do not share state; Type holds a single LogType bit.
    /// </summary>
    public struct Message
    {
        public string Text;
        public LogType Type;
    }
}
