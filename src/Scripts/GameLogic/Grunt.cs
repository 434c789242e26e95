/*
 * Moves a single grunt for its swarm. While the swarm is idle it heads for a random target offset
 * from the swarm centre, with x and y each between min and max in size and of random sign. While
 * the swarm is feeding it walks to a fruit and bites it, at most once per half second per grunt
 * because of a cooldown coroutine. Each bite shrinks the fruit by one percent, and a small enough
 * fruit is removed and turns into new grunts.
 */
using System.Collections;
using UnityEngine;

public class Grunt : MonoBehaviour
{
    public enum Alignment
    {
        player,
        enemy
    }

    [SerializeField] private Alignment alignment;
    [SerializeField] private Swarm swarm;

    private Vector3 targetPos;
    [SerializeField] private AudioSource audioSource;
    private bool onCooldown;
    
    // Start is called before the first frame update
    void Start()
    {
    }

    public void SetSwarm(Swarm swarm)
    {
        this.swarm = swarm;
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void Move(Vector3 pos, float min, float max, float speed)
    {
        // A new target is picked when the swarm centre has moved more than max away from the old
        // target, or when the grunt is within 1 unit of it.
        if (Vector3.Distance(pos, targetPos) > max || Vector3.Distance(transform.localPosition, targetPos) < 1)
        {
            // The integer Range excludes its upper bound, so p is 0 or 1 and then becomes -1 or
            // +1.
            int p = Random.Range(0, 2);
            if (p == 0)
            {
                p = -1;
            }
            
            float x = Random.Range(min, max) * p;
            
            
            p = Random.Range(0, 2);
            if (p == 0)
            {
                p = -1;
            }
            
            float y = Random.Range(min, max) * p;


            targetPos = pos + new Vector3(x, y, 0);
        }

        Vector3 moveDir = targetPos - transform.position;
        transform.localPosition += moveDir.normalized * (speed * Time.deltaTime);
    }

    public void Eat(Fruit fruit, float speed)
    {
        Vector3 moveDir = fruit.transform.position - transform.position;
        transform.localPosition += moveDir.normalized * (speed * Time.deltaTime);
        
        // Bites only once the grunt is within 1 unit of the fruit.
        if (Vector3.Distance(transform.position, fruit.transform.position) > 1)
        {
            return;
        }

        if (onCooldown)
        {
            return;
        }

        onCooldown = true;

        Cooldown();

        fruit.transform.localScale *= 0.99f;

        // A uniform scale s has magnitude s·√3, so the fruit is finished once s drops below about
        // 0.577, which takes about 55 bites from size 1.
        if (fruit.transform.localScale.magnitude < 1f && fruit.gameObject.activeSelf)
        {   
            // Deactivating first makes the activeSelf check fail for other grunts biting the same
            // fruit before the deferred Destroy runs.
            fruit.gameObject.SetActive(false);
            // The float range is truncated, so a fruit of size 1.2 yields 1 to 4 grunts.
            swarm.SpawnGrunts((int)Random.Range(fruit.GetSize(), fruit.GetSize() + 3));
            Destroy(fruit.gameObject);

            if (swarm == GameManager.singleton.GetPlayerSwarm())
            {
                audioSource.Play();
            }
        }
        
    }

    private void Cooldown()
    {
        StartCoroutine(CooldownRoutine());
    }
    
    IEnumerator CooldownRoutine()
    {
        yield return new WaitForSeconds(0.5f);
        onCooldown = false;
    }
}
