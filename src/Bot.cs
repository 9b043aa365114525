/*
 * Drives an opponent that slides along x to follow the ball and, when the ball enters its trigger,
 * sends it away horizontally with a fixed upward speed.
 */
using UnityEngine;
using UnityEngine.Animations;

public class Bot : MonoBehaviour
{   
    private Animator animator;
    public Transform ball;
    float speed = 40;
    Vector3 targetPosition;
    float force = 13;

    void Start()
    {
        targetPosition = transform.position;
        animator = GetComponent<Animator>();
    }
    void Update()
    {
        Move();
    }

    void Move() {
        // Only x tracks the ball; y and z keep their Start values, and MoveTowards caps the step
        // at 40 units per second.
        targetPosition.x = ball.position.x;

        transform.position = Vector3.MoveTowards(transform.position, targetPosition, speed * Time.deltaTime);
    }
    void OnTriggerEnter(Collider other){
        if(other.CompareTag("Ball"))
        {
            Vector3 horizontalDistance = other.transform.position - transform.position;
            horizontalDistance.y = 0;
            Vector3 normalizedhorizontalDistance = horizontalDistance.normalized;
            // Example: a ball 3 units further along z than the bot gives direction (0, 0, 1), so
            // its velocity becomes (0, 10, 13).
            other.GetComponent<Rigidbody>().velocity = normalizedhorizontalDistance*force + new Vector3(0, 10, 0);
        }
    }
}
