// Starts the game as README says (the host, with typed lines in place of taps) in its own save folder.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public sealed class Play
{
    // A new hero in slot 0 on the map, the game services prompt dismissed.
    public static readonly string[] NewHero = { "ButtonSkip", "OnSlotButton 0", "OnNameUpdate Mira", "ButtonCreate", "ButtonOptionTwo" };

    /// <summary>
    /// Each Play has its own folder. Runs on the same Play share its saves and prefs, and Continue
    /// relies on that.
    /// </summary>
    public readonly string folder = Path.Combine(Path.GetTempPath(), "academy-" + Guid.NewGuid().ToString("N"));
    public bool debugBuild;

    // Starts the host, its input and outputs redirected.
    public Process Start()
    {
        ProcessStartInfo start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Host.dll"));
        start.RedirectStandardInput = start.RedirectStandardOutput = start.RedirectStandardError = true;
        // Saves, folio and PlayerPrefs.txt are all written into this folder.
        start.Environment["UNITY_PERSISTENT_DATA_PATH"] = folder;
        start.Environment["UNITY_DATA_PATH"] = Path.Combine(AppContext.BaseDirectory, "Data");
        start.Environment["UNITY_DEBUG_BUILD"] = debugBuild ? "1" : "0";
        return Process.Start(start);
    }

    // Runs the host on these lines; returns what it printed (look, and the log on standard error).
    public string Run(params string[] lines)
    {
        using (Process host = Start())
        {
            // Standard error is read in the background before any input is written. Otherwise a
            // full error pipe could stall the host while standard output is read.
            var error = host.StandardError.ReadToEndAsync();
            foreach (string line in lines)
                host.StandardInput.WriteLine(line);
            // Closing input marks the end of the lines; the run is expected to end after them.
            host.StandardInput.Close();
            string output = host.StandardOutput.ReadToEnd();
            // Two minutes at most, so a hung host fails the test instead of blocking it.
            Assert.True(host.WaitForExit(120000), "host did not end");
            return output + error.Result;
        }
    }

    public string File(string name)
    {
        string path = Path.Combine(folder, name);
        // Returns null when the file is missing, so asserts on it fail instead of throwing here.
        return System.IO.File.Exists(path) ? System.IO.File.ReadAllText(path) : null;
    }

    public static void NoError(string output)
    {
        Assert.DoesNotContain("[Error]", output);
        Assert.DoesNotContain("[Exception]", output);
    }

    public static string[] Lines(string[] start, params string[] more)
    {
        return start.Concat(more).ToArray();
    }

    public static int Count(string text, string part)
    {
        // Escaped, so "(Clone)" and "[Error]" are matched literally.
        return Regex.Matches(text, Regex.Escape(part)).Count;
    }
}
