/*
 * Runs an enemy swarm through a three-state machine held as a delegate. It idles until the player
 * comes within sight, chases toward the player, then stops once within the swarm's own radius.
 * Sight is three times that radius and is recomputed every frame, and an idle swarm far beyond it
 * removes itself.
 */
using UnityEngine;

public class SwarmAI : MonoBehaviour
{
    private delegate void AIState();
    
    [SerializeField] private Swarm swarm;
    [SerializeField] private Swarm playerSwarm;
    [SerializeField] private float sightDistance = 10;

    private AIState currState;
    [SerializeField] private AudioSource audioSource;
    /// <summary>
    /// Set by ChangeState and cleared on the first run of each state, so ChaseState plays its sound
    /// once per entry.
    /// </summary>
    private bool justChangedState;

    
    void Awake()
    {
        swarm = GetComponent<Swarm>();
    }
    
    void Start()
    {
        ChangeState(IdleState);
        playerSwarm = GameManager.singleton.GetPlayerSwarm();
    }

    private void ChangeState(AIState newState)
    {
        currState = newState;
        justChangedState = true;
    }
    
    private float Dist()
    {
        return Vector3.Distance(swarm.transform.position, playerSwarm.transform.position);
    }
    
    private void IdleState()
    {
        justChangedState = false;
        swarm.Stop();
        if (Dist() < sightDistance)
        {
            ChangeState(ChaseState);
            return;
        }

        // With a radius of 3, sight is 9 and self-destruct begins past 270 units.
        if (Dist() > 30 * sightDistance)
        {
            swarm.SelfDestruct();
        }
    }
    
    private void ChaseState()
    {
        if (justChangedState)
        {
            audioSource.Play();
        }
        justChangedState = false;
        swarm.MoveToward(playerSwarm.transform.position);
        if (Dist() < swarm.GetMaxSwarmDist())
        {
            ChangeState(SwarmState);
            return;
        }

        if (Dist() > sightDistance)
        {
            ChangeState(IdleState);
            return;
        }
    }
    
    private void SwarmState()
    {
        justChangedState = false;
        swarm.Stop();
        if (Dist() > swarm.GetMaxSwarmDist())
        {
            ChangeState(ChaseState);
            return;
        }
    }

    private void AITick()
    {
        currState();
    }

    void Update()
    {
        sightDistance = swarm.GetMaxSwarmDist() * 3;
        AITick();
    }
}
