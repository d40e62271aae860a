/*
 * Each frame turns the player camera's local yaw toward the current target of the
 * Herder_DMPController on this object, using a damped rule in degrees.
 */
using UnityEngine;
public class Herder_Head_DMPController : MonoBehaviour
{
    public Camera playerCamera;
    public GameObject HMD;
    public float b = 1f;
    public float kg = 1f;

    public Transform currentTarget;
    private float aDx = 0;
    // Start is called before the first frame update
    public void Start()
    {
        currentTarget = null;
    }

    // Update is called once per frame
    private void Update()
    {
        currentTarget = GetComponent<Herder_DMPController>().currentTarget;

        if (currentTarget == null)
        {
            return;
        }

        float target_angle = Vector3.SignedAngle(currentTarget.position - transform.position, transform.forward, Vector3.up);
        float goal_rel_angle = target_angle;

        Debug.Log(target_angle.ToString() + "  " + goal_rel_angle.ToString());

        // Unlike a per-step rate, aDx is summed across frames and then set directly as the
        // camera's local y Euler angle.
        float yaw_acc = (-b * aDx) - kg * goal_rel_angle;
        aDx += yaw_acc * Time.deltaTime;

        Quaternion target = Quaternion.Euler(new Vector3(0, aDx, 0));
        Debug.Log(target);
        playerCamera.transform.localRotation = target;
    }
}
