/*
 * Plays the game through the same Program and Engine as the console start and checks movement, the
 * camera, spawning, fruit, enemy behaviour, fights and scene changes. Each test calls
 * Program.Layout to start a fresh scene, advances time with Program.Hold (0.02 s a frame, so 0.2 s
 * is ten frames) and reads private fields through Program.Get. All tests share the static prefabs,
 * the GameManager singleton and the Engine lists, so parallel runs are turned off.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test lays the game out as the start does, in a fresh scene, and runs its frames.
public class GameTests
{
    private static Swarm Player => GameManager.singleton.GetPlayerSwarm();

    private static int Grunts(Swarm swarm) => Program.Get<List<Grunt>>(swarm, "grunts").Count;

    private static Swarm Enemy(float x, float y, int grunts)
    {
        Swarm enemy = GameObject.Instantiate(Program.enemySwarmPrefab, new Vector3(x, y, 0), Quaternion.identity).GetComponent<Swarm>();
        enemy.SpawnGrunts(grunts);
        return enemy;
    }

    [Fact]
    public void StartMakesThePlayersSwarm()
    {
        Program.Layout();
        // No frame has run yet, so the player swarm and its 10 grunts come from the Awake calls
        // that Instantiate made in Layout.
        Assert.Equal(Vector3.zero, Player.transform.position);
        Assert.Equal(10, Grunts(Player));
        Program.Hold("-", 0.02f);
        Assert.Contains(Player, Program.Get<List<Swarm>>(GameManager.singleton, "swarms"));
    }

    [Fact]
    public void KeysSteerTheSwarmAndItsGruntsFollow()
    {
        Program.Layout();
        Program.Hold("d", 1.02f);
        Assert.Equal(10, Player.transform.position.x, 3);
        Assert.Equal(0, Player.transform.position.y, 3);
        List<float> distances = Program.Get<List<Grunt>>(Player, "grunts").Select(g => Vector3.Distance(g.transform.position, Player.transform.position)).ToList();
        Assert.All(distances, d => Assert.InRange(d, 0, 2 * Player.GetMaxSwarmDist()));
        Assert.Contains(distances, d => d > 0.5f);
    }

    [Fact]
    public void CameraFollowsAndZoomsOut()
    {
        Program.Layout();
        Camera camera = Engine.Live<Camera>()[0];
        Program.Hold("w", 1);
        Assert.Equal(new Vector3(0, Player.transform.position.y, -10), camera.transform.position);
        Assert.Equal(7.5f, camera.orthographicSize);
        Player.SpawnGrunts(30);
        Program.Hold("-", 0.02f);
        Assert.Equal(20, camera.orthographicSize);
    }

    [Fact]
    public void FruitAndEnemiesSpawnAroundThePlayer()
    {
        Program.Layout();
        // 2.9 s is 145 frames: two fruits and no enemy yet; ten more frames must bring a third
        // fruit and one enemy, each 20 to 40 units off on both axes.
        Program.Hold("-", 2.9f);
        Assert.Equal(2, Engine.Live<Fruit>().Count);
        Assert.Single(Engine.Live<Swarm>());
        Program.Hold("-", 0.2f);
        List<Fruit> fruits = Engine.Live<Fruit>();
        Swarm enemy = Assert.Single(Engine.Live<Swarm>(), s => s != Player);
        Assert.Equal(3, fruits.Count);
        foreach (Component spawned in fruits.Append<Component>(enemy))
        {
            Assert.InRange(Math.Abs(spawned.transform.position.x), 20, 40);
            Assert.InRange(Math.Abs(spawned.transform.position.y), 20, 40);
        }
        Assert.InRange(Grunts(enemy), 2, 10);
        Color color = Program.Get<List<Grunt>>(enemy, "grunts")[0].GetComponent<SpriteRenderer>().color;
        Assert.True(color.r <= 0.5f && color.g <= 0.5f && color.b <= 0.5f);
    }

    [Fact]
    public void FruitRotsToWhiteAndGoes()
    {
        Program.Layout();
        // Placed far from the player swarm at the origin; the single frame runs its Start before
        // its size is read.
        Fruit fruit = GameObject.Instantiate(Program.fruitPrefab, new Vector3(100, 0, 0), Quaternion.identity).GetComponent<Fruit>();
        Program.Hold("-", 0.02f);
        Assert.InRange(fruit.GetSize(), 0.5f, 2);
        Assert.Equal(fruit.GetSize(), fruit.transform.localScale.x);
        // The fruit must still live a tenth of a second before size × 17 seconds, nearly white,
        // and be gone ten frames later; for size 1 that is 845 frames, then 10.
        Program.Hold("-", fruit.GetSize() * 17 - 0.1f);
        Assert.True(fruit != null);
        Assert.InRange(fruit.GetComponent<SpriteRenderer>().color.g, 0.98f, 1);
        Program.Hold("-", 0.2f);
        Assert.True(fruit == null);
    }

    [Fact]
    public async Task FruitAtTheCentreIsEaten()
    {
        Program.Layout();
        Fruit fruit = GameObject.Instantiate(Program.fruitPrefab, Vector3.zero, Quaternion.identity).GetComponent<Fruit>();
        // The frames run on another task, so this loop can poll every 100 ms and end the process
        // with FailFast if grunts pass 1000, rather than hang.
        Task frames = Task.Run(() => Program.Hold("-", 10));
        while (await Task.WhenAny(frames, Task.Delay(100)) != frames)
        {
            if (Grunts(Player) > 1000)
            {
                Environment.FailFast("eating a fruit never ends");
            }
        }
        Assert.True(fruit == null);
        // The destroyed fruit only compares equal to null and its size is still readable: size 1.4
        // allows 11 to 14 grunts.
        Assert.InRange(Grunts(Player), 10 + (int)fruit.GetSize(), 10 + (int)(fruit.GetSize() + 3));
        Assert.Contains(Engine.Live<Grunt>(), g => Program.Get<AudioSource>(g, "audioSource").plays > 0);
    }

    [Fact]
    public void EnemyIdlesChasesIdlesAndGoes()
    {
        Program.Layout();
        Swarm enemy = Enemy(0, 20, 10);
        AudioSource sound = enemy.GetComponent<AudioSource>();
        // After 25 frames 20 units away, the enemy must not have moved; at 8.5 units it must close
        // in within 5 frames and play once, stop at 50 units, and be destroyed at 300.
        Program.Hold("-", 0.5f);
        Assert.Equal(new Vector3(0, 20, 0), enemy.transform.position);
        enemy.transform.position = new Vector3(0, 8.5f, 0);
        Program.Hold("-", 0.1f);
        Assert.InRange(enemy.transform.position.y, 7, 8.4f);
        Assert.Equal(1, sound.plays);
        enemy.transform.position = new Vector3(0, 50, 0);
        Program.Hold("-", 0.1f);
        Vector3 idle = enemy.transform.position;
        Program.Hold("-", 0.5f);
        Assert.Equal(idle, enemy.transform.position);
        enemy.transform.position = new Vector3(0, 300, 0);
        Program.Hold("-", 0.1f);
        Assert.True(enemy == null);
    }

    [Fact]
    public void FightLeavesTheWinnerHalfTheLosersGrunts()
    {
        Program.Layout();
        Swarm enemy = Enemy(0, 4, 4);
        Program.Hold("-", 0.2f);
        Assert.True(enemy == null);
        // The 4-grunt enemy is destroyed within ten frames, and the player keeps 10 − 4 + 4 / 2 =
        // 8 grunts.
        Assert.Equal(10 - 4 + 4 / 2, Grunts(Player));
    }

    [Fact]
    public void LosingAllGruntsLoadsTheMenu()
    {
        Program.Layout();
        Swarm enemy = Enemy(0, 4, 12);
        Program.Hold("-", 1);
        Assert.Equal("Menu", Engine.loadedScene);
        // The enemy was destroyed along with the scene, but its grunts list is still readable: 12
        // − 10 = 2 remain.
        Assert.Equal(12 - 10, Grunts(enemy));
    }

    [Fact]
    public void FiftyGruntsLoadTheWinScene()
    {
        Program.Layout();
        // 10 + 39 = 49 grunts load nothing; the fiftieth loads Win at once, inside SpawnGrunts,
        // and the next Step destroys every live object.
        Player.SpawnGrunts(39);
        Program.Hold("-", 0.02f);
        Assert.Null(Engine.loadedScene);
        Player.SpawnGrunts(1);
        Assert.Equal("Win", Engine.loadedScene);
        Engine.Step();
        Assert.True(Player == null);
    }

    [Fact]
    public void LargeSwarmsGrowMoreSlowly()
    {
        Program.Layout();
        Swarm enemy = Enemy(0, 100, 58);
        Program.Hold("-", 0.02f);
        // 48 / 10 is integer division, so the maximum distance and the collider radius must both
        // be 7.
        Assert.Equal(3 + 48 / 10, enemy.GetMaxSwarmDist());
        Assert.Equal(7, enemy.GetComponent<CircleCollider2D>().radius);
    }

    [Fact]
    public void StartAnswersABadLineAndPlaysTheRest()
    {
        // Console input and output are redirected: "x" is rejected first, then "d 1" plays 50
        // frames and prints time 1.00 s, and the end of input ends Main.
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        Console.SetIn(new StringReader("x\nd 1\n"));
        Program.Main();
        Assert.StartsWith("expected KEYS SECONDS", output.ToString());
        Assert.Contains("time 1.00 s", output.ToString());
    }
}
