// Stand-in for the USB flash loader command line (the serial bootloader programmer) that 008_EvnoVex
// starts from <temp>/Flash Loader Demonstrator/IXVIROFlashLoader.exe, as
//   -c --pn <port number> --br <baud> -i <device> -e --all -d --a <address> --fn "<file>"
// It talks to no device: it checks its arguments and the file, prints the steps it would take and
// exits 0; a missing argument exits 2, a missing file 3.
using System;
using System.Collections.Generic;
using System.IO;

static class FlashLoader
{
    static int Main(string[] args)
    {
        var options = new Dictionary<string, string>();
        for (int i = 0; i < args.Length; i++)
            if (args[i].StartsWith("-"))
                options[args[i]] = i + 1 < args.Length && !args[i + 1].StartsWith("-") ? args[i + 1] : "";

        foreach (string option in new[] { "-c", "--pn", "--br", "-i", "-d", "--a", "--fn" })
        {
            if (!options.ContainsKey(option) || (option != "-c" && option != "-d" && options[option] == ""))
            {
                Console.WriteLine("Flash loader: missing argument " + option);
                return 2;
            }
        }

        string file = options["--fn"];
        if (!File.Exists(file))
        {
            Console.WriteLine("Flash loader: file not found: " + file);
            return 3;
        }

        Console.WriteLine("Connecting to COM" + options["--pn"] + " at " + options["--br"] + " baud, device " + options["-i"]);
        if (options.ContainsKey("-e")) Console.WriteLine("Erasing " + (options.ContainsKey("--all") ? "all pages" : "pages"));
        Console.WriteLine("Downloading " + file + " (" + new FileInfo(file).Length + " bytes) at 0x" + options["--a"]);
        for (int percent = 25; percent <= 100; percent += 25) Console.WriteLine("  " + percent + "%");
        Console.WriteLine("Download complete");
        return 0;
    }
}
