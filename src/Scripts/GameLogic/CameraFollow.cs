/*
 * Centres this camera on the player swarm every frame and scales its orthographic size with the
 * swarm's spread.
 */
using UnityEngine;

public class CameraFollow : MonoBehaviour
{
    [SerializeField] private Swarm playerSwarm;
    private Camera myCam;

    void Start()
    {
        playerSwarm = GameManager.singleton.GetPlayerSwarm();
        myCam = GetComponent<Camera>();
    }

    // Update is called once per frame
    void Update()
    {
        transform.position = new Vector3(playerSwarm.transform.position.x, playerSwarm.transform.position.y, -10);
        // A swarm size of 4 gives a half-height of 10.
        myCam.orthographicSize = playerSwarm.GetSize() * 2.5f;
    }
}
