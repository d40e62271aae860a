/*
 * Moves one target each fixed step, but only after ActivateTarget and only when runSimulation is
 * set or this client is Photon's master client. Each step it sets targetContained from the
 * distance to ContainmentArea and stops the Rigidbody. Unless the target is contained, it then
 * flees straight away from the nearest herder under Herders.
 */
using UnityEngine;
using Photon.Pun;

public class TargetMovement_Controller : MonoBehaviour
{
    public int targetNumber = 0;
    public bool active = false;
    public bool runSimulation = false;
    public float fleeDistance = 10f;
    public float fleeSpeed = 2f;
    [HideInInspector]
    public Vector3 initPos;
    [HideInInspector]
    public bool inContainmentArea = false;
    [HideInInspector]
    public bool targetContained = false;
    [HideInInspector]
    public bool targetRunning = false;
    private Rigidbody rb;

    private void Awake()
    {
        rb = GetComponent<Rigidbody>();
        initPos = transform.position;
    }

    public void ActivateTarget()
    {
        active = true;
    }

    private void FixedUpdate()
    {
        if (!runSimulation && !PhotonNetwork.IsMasterClient)
        {
            return;
        }

        if (!active)
        { return; }

        // The target is contained when it stands inside the containment area's circle
        Transform containmentArea = GameObject.Find("ContainmentArea").transform;
        Vector3 toContainmentArea = containmentArea.position - transform.position;
        toContainmentArea.y = 0;
        // The radius is half the area's world x scale, and height is ignored: at scale 10 a target
        // 4 away is contained and one 6 away is not.
        inContainmentArea = toContainmentArea.magnitude < containmentArea.lossyScale.x / 2;
        targetContained = inContainmentArea;

        rb.velocity = Vector3.zero;
        targetRunning = false;
        if (targetContained)
        { return; }

        // Run straight away from the nearest herder when it comes too close
        Rigidbody[] herders = GameObject.Find("Herders").GetComponentsInChildren<Rigidbody>();
        Vector3 fleeVector = Vector3.zero;
        // Starting at fleeDistance means only herders closer than that count. With herders 6 and 8
        // away, the target runs from the one at 6, at fleeSpeed.
        float nearestDistance = fleeDistance;
        foreach (Rigidbody herder in herders)
        {
            Vector3 awayFromHerder = transform.position - herder.transform.position;
            awayFromHerder.y = 0;
            if (awayFromHerder.magnitude < nearestDistance)
            {
                nearestDistance = awayFromHerder.magnitude;
                fleeVector = awayFromHerder;
            }
        }

        if (nearestDistance < fleeDistance)
        {
            rb.velocity = fleeVector.normalized * fleeSpeed;
            targetRunning = true;
        }
    }
}
