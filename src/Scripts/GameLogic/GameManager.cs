/*
 * Holds the static singleton that other components use to reach the player swarm. On Awake it
 * builds that swarm from a prefab with ten grunts, and swarms add themselves to its list as they
 * start.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameManager : MonoBehaviour
{
    public static GameManager singleton;

    [Header("Swarms")]
    [SerializeField] private Swarm playerSwarm;
    [SerializeField] private List<Swarm> swarms;
    [SerializeField] private GameObject swarmPrefab;
    
    void Awake()
    {
        if (singleton == null)
        {
            singleton = this;
        }
        else
        {
            Destroy(gameObject);
        }
        
        // Done in Awake so the player swarm exists before other scene objects ask for it in Start.
        playerSwarm = Instantiate(swarmPrefab, Vector3.zero, Quaternion.identity).GetComponent<Swarm>();
        playerSwarm.MakePlayerSwarm();
        playerSwarm.SpawnGrunts(10);
    }

    public Swarm GetPlayerSwarm()
    {
        return playerSwarm;
    }

    public void RegisterSwarm(Swarm swarm)
    {
        swarms.Add(swarm);
    }
}
