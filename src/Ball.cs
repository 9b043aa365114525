/*
 * Plays the assigned audio on contact with objects tagged "wall" or "racket"; a wall contact also
 * sets the rigidbody's velocity to zero, stopping the ball there.
 */
using System.Security.Cryptography;
using TMPro;
using UnityEngine;

public class Ball : MonoBehaviour
{
    Rigidbody rb;
    Vector3 initialPos;
    public AudioSource audioSource;
    void Start()
    {
        rb = GetComponent<Rigidbody>();
        initialPos = transform.position;
    }

    private void OnCollisionEnter(Collision other)
    {
        if (other.transform.CompareTag("wall"))
        {
            audioSource.Play();
            GetComponent<Rigidbody>().velocity = Vector3.zero;
        }
        if(other.transform.CompareTag("racket"))
        {
            audioSource.Play();
        }
    }
}
