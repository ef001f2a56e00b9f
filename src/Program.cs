using System;
using System.IO;
using UnityEngine;

/// <summary>
/// The start. It does the Unity player's part: it says which GameObjects and components each
/// scene holds (Unity keeps that in scene files) and runs the stand-in player from the first
/// scene, Connect, on the input script.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        RegisterScenes();
        using (TextReader script = args.Length > 0 ? File.OpenText(args[0]) : Console.In)
        {
            return Player.Run("Connect", script);
        }
    }

    public static void RegisterScenes()
    {
        Player.RegisterScene("Connect", () => new GameObject("MockConnection").AddComponent("MockConnection"));
        Player.RegisterScene("MainMenu", BuildMainMenu);
        Player.RegisterScene("GraphTraining", () =>
        {
            new GameObject("Main Camera").AddComponent("Camera");
            new GameObject("Line Graphs").transform.parent = new GameObject("GUI Layout").transform;
            new GameObject("GraphTrainingLayout").AddComponent("GraphTrainingLayout");
        });
        // The games are not part of this code: a game scene holds the overlay that game scenes
        // carry, and the game's stand-in on the object named after the scene.
        Player.RegisterDefaultScene(name =>
        {
            var game = new GameObject(name);
            game.AddComponent("IntroBehaviour");
            game.AddComponent("GameScene");
        });
    }

    public static void BuildMainMenu()
    {
        new GameObject("Main Camera").AddComponent("Camera");
        new GameObject("MainMenuLayout").AddComponent("MainMenuLayout");
    }
}
