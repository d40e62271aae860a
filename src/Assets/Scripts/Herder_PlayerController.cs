/*
 * Moves the player only while the active flag is true, which Start resets to false. Each active
 * frame it locks and hides the cursor, clears the Rigidbody's velocities, turns the object by
 * horizontal mouse motion, and steps it along its own axes from WASD keys.
 */
using UnityEngine;
using Photon.Pun;
public class Herder_PlayerController : MonoBehaviour
{
    public float movementSpeed = 5f;
    private float rotationSpeed = 1f;
    public bool active = false;
    public Camera playerCamera;

    // Start is called before the first frame update
    private void Start()
    {
        
        active = false;
    }
        

    // Update is called once per frame
    private void Update()
    {
        
            if (active)
            {
                Cursor.lockState = CursorLockMode.Locked;
                // Hide the cursor
                Cursor.visible = false;
                // Clearing both velocities each frame keeps physics from adding drift or spin, so
                // only the key-driven step below moves the object.
                GetComponent<Rigidbody>().velocity = Vector3.zero;
                GetComponent<Rigidbody>().angularVelocity = Vector3.zero;

                transform.Rotate(0, Input.GetAxis("Mouse X") * rotationSpeed, 0);
                Vector3 movementDirection = Vector3.zero;

                // Forward movement
                if (Input.GetKey(KeyCode.W))
                {
                    movementDirection += transform.forward;
                }
                else if (Input.GetKey(KeyCode.S))
                {
                    // Reached only when W is not held, so W wins if both are down; D likewise wins
                    // over A.
                    movementDirection += transform.forward * -1;
                }

                // Sideways movement
                if (Input.GetKey(KeyCode.D))
                {
                    movementDirection += transform.right;
                }
                else if (Input.GetKey(KeyCode.A))
                {
                    movementDirection += transform.right * -1;
                }

                // Diagonals sum two unit vectors, so at movementSpeed 5 diagonal speed is about
                // 7.07 units per second.
                transform.localPosition += movementDirection * movementSpeed * Time.deltaTime;
            }
        
    }
}
