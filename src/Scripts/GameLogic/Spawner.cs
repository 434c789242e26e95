/*
 * Follows the player swarm and, every spawnTime seconds, places a random fruit prefab at a random
 * offset from it. Every third tick it also places an enemy swarm with a dark random colour and a
 * random number of grunts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Spawner : MonoBehaviour
{
    [SerializeField] private float minSpawnDistance = 20f;
    [SerializeField] private float maxSpawnDistance = 40f;
    [SerializeField] private float spawnTime = 1.5f;
    [SerializeField] private int minGrunts = 2;
    [SerializeField] private int maxGrunts = 10;
    [SerializeField] private Swarm swarmPrefab;
    [SerializeField] private List<Fruit> fruitPrefabs;
    
    void Start()
    {
        Spawn();
    }

    void Update()
    {
        transform.position = GameManager.singleton.GetPlayerSwarm().transform.position;
    }

    private void Spawn()
    {
        StartCoroutine(SpawnRoutine());
    }

    IEnumerator SpawnRoutine()
    {
        int i = 0;
        while (true)
        {
            // i cycles 1, 2, 0, so a swarm appears on the third, sixth and ninth tick and so on.
            i = (i + 1) % 3;
            if (i == 0)
            {
                Swarm s = Instantiate(swarmPrefab, RandomPos(), Quaternion.identity);
                s.SetColor(new Color(Random.Range(0f, 0.5f), Random.Range(0f, 0.5f), Random.Range(0f, 0.5f)));
                // The integer Range excludes its top, so the +1 lets maxGrunts itself be chosen: 2
                // to 10 with the defaults.
                s.SpawnGrunts(Random.Range(minGrunts, maxGrunts + 1));
            }
            Instantiate(fruitPrefabs[Random.Range(0,fruitPrefabs.Count)], RandomPos(), Quaternion.identity);
            yield return new WaitForSeconds(spawnTime);
        }
    }

    private Vector3 RandomPos()
    {
        int p = Random.Range(0, 2);
        if (p == 0)
        {
            p = -1;
        }
            
        // x and y each have a magnitude of 20 to 40 by default, so spawns land outside a 40-unit
        // square centred on the player.
        float x = Random.Range(minSpawnDistance, maxSpawnDistance) * p;
            
            
        p = Random.Range(0, 2);
        if (p == 0)
        {
            p = -1;
        }
            
        float y = Random.Range(minSpawnDistance, maxSpawnDistance) * p;

        return transform.position + new Vector3(x, y, 0);
    }
}
