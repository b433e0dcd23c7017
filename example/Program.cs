// The start: does Unity's part for the game's scene (loads it, runs frames) and passes each typed shop button
// to IapManager: the name of one of its public methods and, for the turret ones, an ETURRET name.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static class Program
{
    const float FrameTime = 1f / 30;

    public static void Main(string[] args)
    {
        // The first argument, when given, replaces the default receipt server address; Load builds
        // every object and runs each Awake at once, while each Start waits for a frame.
        Scene.Load(args.Length > 0 ? args[0] : Scene.ReceiptServerUrl);
        // Frames run until every Start has run and every coroutine has ended, so the scene is
        // ready before the first line is read.
        EngineLoop.RunUntilIdle(FrameTime);
        PrintButtons();

        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            MethodInfo button = Buttons().FirstOrDefault(method => words.Length > 0 && method.Name == words[0]);
            ETURRET turretType = default(ETURRET);
            bool takesTurret = button != null && button.GetParameters().Length == 1;
            // A wrong word count or an unparsed turret name prints the lists again; Enum.TryParse
            // is case-sensitive here and also takes a number, so "0" stands for the value 0.
            if (button == null || words.Length != (takesTurret ? 2 : 1) || (takesTurret && !Enum.TryParse(words[1], out turretType)))
            {
                PrintButtons();
                continue;
            }
            // A button that returns nothing gives null and prints no result line.
            object result = button.Invoke(IapManager.Instance, takesTurret ? new object[] { turretType } : null);
            if (result != null)
            {
                Console.WriteLine(button.Name + " -> " + result);
            }
            EngineLoop.RunUntilIdle(FrameTime);
        }
        EngineLoop.Quit();
    }

    static MethodInfo[] Buttons()
    {
        // DeclaredOnly leaves out inherited MonoBehaviour methods, IsSpecialName drops property
        // accessors, and All is true on an empty parameter list, so methods without parameters
        // count too.
        return typeof(IapManager).GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
            .Where(method => !method.IsSpecialName && method.GetParameters().All(parameter => parameter.ParameterType == typeof(ETURRET)))
            .ToArray();
    }

    static void PrintButtons()
    {
        Console.WriteLine("Shop buttons: " + string.Join(", ", Buttons().Select(method => method.GetParameters().Length == 0 ? method.Name : method.Name + " <turret>")));
        Console.WriteLine("Turrets: " + string.Join(", ", Enum.GetNames(typeof(ETURRET))) + ". quit ends.");
    }
}
