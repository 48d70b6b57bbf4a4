/*
 * Writes messages as lines to a text file under the current directory, flushing after each one;
 * while disabled is true, the constructor opens nothing and Log does nothing.
 */
using System;
using System.IO;
namespace App
{
    class DebugLogger
    {
        private TextWriter writer;
        bool disabled = true;
        public DebugLogger()
        {
            if (disabled)
                return;
            writer = File.CreateText(Environment.CurrentDirectory + Localization.StringTable.DecodedString38());
        }
        public void Log(string message)
        {
            if (disabled)
                return;
            writer.WriteLine(message);
            writer.Flush();
        }
    }
}
