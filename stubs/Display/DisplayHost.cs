// Stand-in for the display program: the host program that shows the InnerTube and ParticleEditor
// displays with a settings file. The display program is not part of this code and is not installed
// here, so the stand-in says on standard output what it was asked to show and with which settings.
using System;

namespace DisplayProgram
{
    public static class DisplayHost
    {
        /// <summary>
        /// Shows the display `name` with the settings file `settingsFile`.
        /// </summary>
        public static void Show(string name, string settingsFile)
        {
            Console.Out.WriteLine("Display program: showing " + name + " with settings file '" + settingsFile + "'");
            Console.Out.Flush();
        }
    }
}
