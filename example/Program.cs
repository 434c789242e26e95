// The start: plays the engine's part. It lays out the Game scene as its scene and prefab assets would, then plays
// it from typed lines "KEYS SECONDS" and prints the game after each.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Prefab templates that Layout rebuilds on every call; they are public so the tests can
/// instantiate enemies and fruit from them.
/// </summary>
public static class Program
{
    public static GameObject gruntPrefab, playerSwarmPrefab, enemySwarmPrefab, fruitPrefab;

    public static void Main()
    {
        Layout();
        string line;
        // Reading stops at the end of input or once a script has loaded a scene, because that
        // scene's objects are destroyed at the end of the loading frame.
        while (Engine.loadedScene == null && (line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // A line passes only with exactly two words: KEYS is "-" or made only of lower-case w,
            // a, s and d (trimming them all leaves it empty), and SECONDS is a non-negative number
            // parsed with the invariant culture, so "wd 1.5" reads the same in every locale.
            if (words.Length != 2 || (words[0] != "-" && words[0].Trim("wasd".ToCharArray()) != "")
                || !float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds) || seconds < 0)
            {
                Console.WriteLine("expected KEYS SECONDS: KEYS any of w, a, s, d or - for none, e.g. \"wd 1.5\"");
                continue;
            }
            Hold(words[0], seconds);
            // After a load, the last frame destroyed every live object, so there is no game to
            // print; Main reports the scene instead.
            if (Engine.loadedScene == null)
            {
                Print();
            }
        }
        if (Engine.loadedScene != null)
        {
            Console.WriteLine($"scene {Engine.loadedScene}");
        }
    }

    // The prefabs and the scene's objects, their serialized fields filled as the scene's data would fill them.
    public static void Layout()
    {
        // A new scene first destroys whatever an earlier Layout put live, which each test relies
        // on, and resets time to 0.
        Engine.NewScene();
        // gruntPrefab must exist before SwarmPrefab runs, because each swarm template stores it.
        gruntPrefab = new GameObject();
        Set(gruntPrefab.AddComponent<Grunt>(), "audioSource", gruntPrefab.AddComponent<AudioSource>());
        gruntPrefab.AddComponent<SpriteRenderer>();
        playerSwarmPrefab = SwarmPrefab();
        enemySwarmPrefab = SwarmPrefab();
        Set(enemySwarmPrefab.AddComponent<SwarmAI>(), "audioSource", enemySwarmPrefab.AddComponent<AudioSource>());
        fruitPrefab = new GameObject { tag = "Fruit" };
        fruitPrefab.AddComponent<Fruit>();
        fruitPrefab.AddComponent<SpriteRenderer>();
        fruitPrefab.AddComponent<CircleCollider2D>();

        GameObject manager = new GameObject();
        Set(manager.AddComponent<GameManager>(), "swarmPrefab", playerSwarmPrefab);
        GameObject spawner = new GameObject();
        Spawner spawnerScript = spawner.AddComponent<Spawner>();
        // This field holds the Swarm component rather than a GameObject; instantiating a component
        // returns the matching component of the copy.
        Set(spawnerScript, "swarmPrefab", enemySwarmPrefab.GetComponent<Swarm>());
        Set(spawnerScript, "fruitPrefabs", new List<Fruit> { fruitPrefab.GetComponent<Fruit>() });
        GameObject camera = new GameObject();
        camera.AddComponent<Camera>();
        camera.AddComponent<CameraFollow>();
        GameObject input = new GameObject();
        input.AddComponent<PlayerInputHandler>();
        // These four are templates too: Instantiate makes their live copies at the origin and
        // calls Awake on each in this order, while Start waits for the first frame.
        foreach (GameObject sceneObject in new[] { manager, spawner, camera, input })
        {
            GameObject.Instantiate(sceneObject, Vector3.zero, Quaternion.identity);
        }
    }

    // Holds KEYS (w, a, s, d; anything else holds none) for SECONDS of game time, or until a scene is loaded.
    public static void Hold(string keys, float seconds)
    {
        Engine.keys.Clear();
        foreach (char key in keys)
        {
            // Each character is upper-cased and matched by name against KeyCode, so 'w' holds W
            // while '-' matches nothing and is skipped.
            if (Enum.TryParse(key.ToString().ToUpperInvariant(), out KeyCode code))
            {
                Engine.keys.Add(code);
            }
        }
        // The frame count is seconds over the fixed 0.02 s step, rounded so float error cannot
        // drop a frame: 1.5 s gives 75 frames, 1.02 s gives 51.
        for (int i = 0; i < MathF.Round(seconds / Time.deltaTime) && Engine.loadedScene == null; i++)
        {
            Engine.Step();
        }
    }

    /// <summary>
    /// Reads a non-public instance field declared on the object's own type; a misspelt name makes
    /// GetField return null and the call throws.
    /// </summary>
    public static T Get<T>(object target, string field)
    {
        return (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
    }

    private static void Set(object target, string field, object value)
    {
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }

    private static GameObject SwarmPrefab()
    {
        GameObject swarm = new GameObject { tag = "Swarm" };
        Set(swarm.AddComponent<Swarm>(), "gruntPrefab", gruntPrefab);
        swarm.AddComponent<CircleCollider2D>();
        return swarm;
    }

    private static void Print()
    {
        Swarm player = GameManager.singleton.GetPlayerSwarm();
        Camera camera = Engine.Live<Camera>()[0];
        Console.WriteLine($"time {Engine.time:F2} s");
        Console.WriteLine($"  player swarm at {player.transform.position}, {Get<List<Grunt>>(player, "grunts").Count} grunts");
        Console.WriteLine($"  camera at {camera.transform.position}, size {camera.orthographicSize:F2}");
        foreach (Swarm swarm in Engine.Live<Swarm>())
        {
            if (swarm != player)
            {
                Console.WriteLine($"  enemy swarm at {swarm.transform.position}, {Get<List<Grunt>>(swarm, "grunts").Count} grunts");
            }
        }
        foreach (Fruit fruit in Engine.Live<Fruit>())
        {
            Console.WriteLine($"  fruit at {fruit.transform.position}, size {fruit.transform.localScale.x:F2}");
        }
    }
}
