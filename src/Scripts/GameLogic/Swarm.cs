/*
 * Drives one swarm. Each physics step it moves its centre by the current movement vector, sizes
 * its trigger circle from its grunt count, and tells its grunts to wander or to eat. Trigger enter
 * and exit events keep counts and lists of the swarms and fruits that overlap it. While another
 * swarm overlaps, this one calls Kill on the first of them, and that swarm removes grunts once its
 * own step has finished. A swarm left with no grunts loads the Menu scene if it is the player's,
 * or else hands half its earlier count to the swarm that emptied it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Swarm : MonoBehaviour
{
    [Header("Config")]
    [SerializeField] private GameObject gruntPrefab;
    [Header("Swarm")]
    [SerializeField] private float minSwarmDist = 2f;
    [SerializeField] private float maxSwarmDist = 5f;
    [SerializeField] private Color gruntColor = Color.black;
    [Header("Stats")]
    [SerializeField] private float speed = 10f;
    
    private Vector3 movement = Vector3.zero;
    private CircleCollider2D circleCollider2D;

    private bool isPlayerSwarm;
    [SerializeField] private List<Grunt> grunts;

    [Header("Actions")]
    [SerializeField] private int attacking;
    [SerializeField] private List<Swarm> swarms;
    [SerializeField] private int swarming;
    [SerializeField] private List<Fruit> fruits;
    /// <summary>
    /// True while FixedUpdate walks the grunt list, and KillRoutine waits for it to clear so grunts
    /// are not removed mid-loop.
    /// </summary>
    [SerializeField] private bool acting;
    
    void Start()
    {
        circleCollider2D = GetComponent<CircleCollider2D>();

        GameManager.singleton.RegisterSwarm(this);
    }

    public void MakePlayerSwarm()
    {
        isPlayerSwarm = true;
    }

    public void SpawnGrunts(int n)
    {
        for (int i = 0; i < n; i++)
        {
            Grunt grunt = Instantiate(gruntPrefab, transform.position, Quaternion.identity).GetComponent<Grunt>();
            grunt.GetComponent<SpriteRenderer>().color = gruntColor;
            RegisterGrunt(grunt);
            grunt.SetSwarm(this);
        }

        if (grunts.Count >= 50)
        {
            if (this == GameManager.singleton.GetPlayerSwarm())
            {
                SceneManager.LoadScene("Win");
            }
        }
    }

    public void SetColor(Color color)
    {
        gruntColor = color;
    }
    
    void FixedUpdate()
    {
        transform.localPosition += movement * (speed * Time.deltaTime);

        // Integer division applies here, so 25 grunts give min 2 and max 3 + 15/6 = 5.
        minSwarmDist = grunts.Count / 10;
        maxSwarmDist = 3 + (grunts.Count - 10) / 6;

        // At 60 grunts the first formula gives 3 + 50/6 = 11, so max is recomputed as 3 + 50/10 =
        // 8.
        if (maxSwarmDist > 10)
        {
            maxSwarmDist = 3 + (grunts.Count - 10) / 10;
        }
        
        // The trigger radius follows maxSwarmDist, so bigger swarms pick up fruit and rivals from
        // farther away.
        circleCollider2D.radius = maxSwarmDist;

        if (swarming <= 0)
        {
            swarming = 0;
        }

        acting = true;
        if (attacking > 0)
        {
            // The overlapped swarm loses as many grunts as this swarm has.
            swarms[0].Kill(grunts.Count, this);
        }

        // count is taken once, and the check inside stops the loop early if the list has shrunk.
        for (int i = 0, count = grunts.Count; i < count; i++)
        {
            if (i >= grunts.Count)
            {
                break;
            }

            if (swarming == 0 && attacking == 0)
            {
                grunts[i].Move(transform.localPosition, minSwarmDist, maxSwarmDist, speed * 2f);
            }
            else if(swarming > 0)
            {
                grunts[i].Eat(fruits[0], speed + 5f);
            }
        }

        acting = false;
    }

    public void RegisterGrunt(Grunt grunt)
    {
        grunts.Add(grunt);
    }

    public void Move(Vector3 movement)
    {
        this.movement = movement;
    }

    /// <summary>
    /// z is zeroed to keep the swarm in the 2D plane, and the direction is normalised so speed
    /// alone sets the pace.
    /// </summary>
    public void MoveToward(Vector3 goalPos)
    {
        goalPos.z = 0;
        Vector3 moveDir = goalPos - transform.position;
        Move(moveDir.normalized);
    }

    public void Stop()
    {
        movement = Vector3.zero;
    }

    public float GetMaxSwarmDist()
    {
        return maxSwarmDist;
    }

    public void SelfDestruct()
    {
        foreach (Grunt grunt in grunts)
        {
            Destroy(grunt.gameObject);
        }
        Destroy(gameObject);
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("Swarm"))
        {
            attacking += 1;
            swarms.Add(other.GetComponent<Swarm>());
            return;
        }
        if (other.CompareTag("Fruit"))
        {
            swarming += 1;
            fruits.Add(other.GetComponent<Fruit>());
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (other.CompareTag("Swarm"))
        {
            attacking -= 1;
            swarms.Remove(other.GetComponent<Swarm>());
            return;
        }
        if (other.CompareTag("Fruit"))
        {
            swarming -= 1;
            fruits.Remove(other.GetComponent<Fruit>());
        }
    }

    public float GetSize()
    {
        return maxSwarmDist;
    }

    public void Kill(int count, Swarm swarm)
    {
        // gain is taken now, before any grunts are removed, so 9 grunts give 4.
        int gain = grunts.Count / 2;
        StartCoroutine(KillRoutine(count, swarm, gain));
    }

    IEnumerator KillRoutine(int count, Swarm swarm, int gain)
    {
        yield return new WaitUntil(() => !acting);
        for (int i = 0; i < count; i++)
        {
            Grunt grunt = grunts[0];
            grunts.Remove(grunt);
            Destroy(grunt.gameObject);
            if (grunts.Count <= 0)
            {
                if (isPlayerSwarm)
                {
                    SceneManager.LoadScene("Menu");
                    yield break;
                }
                else
                {
                    swarm.SpawnGrunts(gain);
                    Destroy(gameObject);
                    yield break;
                }
            }
        }
    }
}
