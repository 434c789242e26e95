/*
 * Turns held W, A, S and D keys into a movement direction each frame and passes it to the player
 * swarm.
 */
using UnityEngine;

public class PlayerInputHandler : MonoBehaviour
{
    [SerializeField] private Swarm playerSwarm;

    private void Start()
    {
        playerSwarm = GameManager.singleton.GetPlayerSwarm();
    }

    // Update is called once per frame
    void Update()
    {
        Vector3 movement = Vector3.zero;
        if (Input.GetKey(KeyCode.W))
        {
            movement += new Vector3(0, 1, 0);
        }
        if (Input.GetKey(KeyCode.A))
        {
            movement += new Vector3(-1, 0, 0);
        }
        if (Input.GetKey(KeyCode.S))
        {
            movement += new Vector3(0, -1, 0);
        }
        if (Input.GetKey(KeyCode.D))
        {
            movement += new Vector3(1, 0, 0);
        }

        // The direction is not normalised, so W plus D gives (1,1,0) and moves diagonally about
        // 1.41 times as fast.
        playerSwarm.Move(movement);
    }
}
