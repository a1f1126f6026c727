// Stand-in for the CodeMeter runtime installer: "installing" creates the CodeMeter stand-in's folder.
using System;
using System.IO;
using WibuCmNET;

namespace CodeMeterRuntimeSetup
{
    public static class Program
    {
        public static int Main()
        {
            string folder = new CmRuntime().Folder;
            Directory.CreateDirectory(folder);
            Console.WriteLine("CodeMeter runtime stand-in installed in " + folder);
            return 0;
        }
    }
}
