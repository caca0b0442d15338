/*
 * Plain holder for three settable strings describing an application and its version.
 */
using System;

namespace LanleVio
{
    public class Application
    {
        public string VALNEVIKName { get; set; }
        public string AppName { get; set; }
        public string Version { get; set; }

        public Application()
        { }
    }
}
