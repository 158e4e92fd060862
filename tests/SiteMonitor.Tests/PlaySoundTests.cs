/*
 * Runs the PlaySound program's Main in this process with a sound file and a repeat count of 2,
 * capturing console output to count the "Playing" lines that WindowsMediaPlayer writes once per
 * play.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Xunit;

public class PlaySoundTests
{
    [Fact]
    public void PlaysTheFileRepeatTimes()
    {
        string file = Path.Combine(TestUtil.TempDir(), "alert.wav");
        File.WriteAllBytes(file, new byte[44]);
        // Main is static and not public, so it is found by type and assembly name with NonPublic
        // binding.
        MethodInfo main = Type.GetType("PlaySound.Program, PlaySound").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
        TextWriter old = Console.Out;
        StringWriter sw = new StringWriter();
        Console.SetOut(sw);
        try { main.Invoke(null, new object[] { new[] { file, "2" } }); }
        finally { Console.SetOut(old); }
        Assert.Equal(2, Regex.Matches(sw.ToString(), "Playing " + Regex.Escape(file)).Count);
    }
}
