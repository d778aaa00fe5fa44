/*
 * Debug-output logging behind an abstract base: DebugLogger formats the message with String.Format
 * and writes it to the debugger.
 */
using System;
using System.Diagnostics;

namespace NorthernLights
{
    public abstract class ILogger
    {
        public abstract void Write(string format, params object[] args);
    }

    public class DebugLogger : ILogger
    {
        public override void Write(string format, params object[] args)
        {
            Debug.WriteLine(String.Format(format, args));
        }
    }
}
