/*
 * Gives each fruit a random uniform scale at start, then tints it from red toward white over a
 * lifetime proportional to that scale and destroys it when the time runs out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Fruit : MonoBehaviour
{
    [SerializeField] private float minSize = 0.5f;
    [SerializeField] private float maxSize = 2f;
    [SerializeField] private float rotTime = 15f;
    private float timer;
    private SpriteRenderer sr;
    [SerializeField] private float size;

    void Awake()
    {
        sr = GetComponent<SpriteRenderer>();
    }

    void Start()
    {
        size = Random.Range(minSize, maxSize);
        transform.localScale = Vector3.one * size;
        // Replaces the serialized value, so a fruit of size 1.5 lasts 25.5 seconds.
        rotTime = size * 17;
        Rot();
    }

    private void Rot()
    {
        StartCoroutine(RotRoutine());
    }
    
    IEnumerator RotRoutine()
    {
        while (true)
        {
            yield return null;

            timer += Time.deltaTime;
            // Green and blue climb from 0 to 1 together, so the tint goes from red to white.
            sr.color = new Color(1, timer / rotTime, timer / rotTime);
            if (timer >= rotTime)
            {
                Destroy(gameObject);
            }
        }
    }

    public float GetSize()
    {
        return size;
    }
}
