using UnityEngine;
using Unity.MLAgents;
using Unity.MLAgents.Sensors;
using Unity.MLAgents.Actuators;
using Photon.Pun;
using Photon.Realtime;

/// <summary>
/// Picks which target this herder pursues. Action 0, or any value above the target count, means no
/// target.
/// </summary>
public class DRL_TargetSelectionAgent : Agent
{

    public GameObject herderParentObject;
    private Rigidbody[] otherHerders;
    private Rigidbody[] targets;
    public Transform containmentArea;
    public int targetNumber;
    public bool active = false;
    private Transform trHerder;
    private Rigidbody rbHerder;
    private bool[] targetsContained;
    public int maxTargets = 5;
    private int[] targetorder;
    private Vector3 myPosition;
    private Vector3[] otherHerderPosition;

    [HideInInspector]
    public Transform currentTarget;

    public float positionNormFactor = 80.5f;

    public float velocityNormFactor = 5.0f;

    private float decisionPeriod;

    

    public override void Initialize()
    {
        trHerder = transform;
        rbHerder = GetComponent<Rigidbody>();
        // The DecisionRequester must be on the same GameObject. Its period turns the position
        // change between observations into a speed.
        decisionPeriod = this.gameObject.GetComponent<Unity.MLAgents.DecisionRequester>().DecisionPeriod;
        // Seeded here so the first speed is measured from the spawn position.
        myPosition = trHerder.position;

        // find herders
        herderParentObject = GameObject.Find("Herders");

        // find containment area
        containmentArea = GameObject.Find("ContainmentArea").transform;

        // find other herders
        otherHerders = herderParentObject.GetComponentsInChildren<Rigidbody>();

        // A position snapshot kept index-aligned with otherHerders and refreshed on every
        // observation.
        otherHerderPosition = System.Array.ConvertAll(otherHerders, herder => herder.position);
    }

    public override void OnEpisodeBegin()
    {
        targetNumber = 0;

        currentTarget = null;
    }

    public void ActivateHerderAgent()
    {
        SetTargets(GameObject.Find("TargetHerd"));
        active = true;
    }

    public void SetTargets(GameObject herd)
    {
        // Add targets
        targets = herd.GetComponentsInChildren<Rigidbody>();
        targetsContained = new bool[targets.Length];
    }

    /// <summary>
    /// Collect vector observations from the environment
    /// </summary>
    public override void CollectObservations(VectorSensor sensor)
    {
        // Until ActivateHerderAgent has run, targets is null and no observations are added.
        if (active == false)
        {
            return;
        }

        // Add number of target position
        // Position of targets
        // Velocity of targets
        // Position of containmentArea
        // Position of other herders
        // Position of self
        // Velocity of self

        // Observe position of self
        sensor.AddObservation(trHerder.position.x / positionNormFactor);
        sensor.AddObservation(trHerder.position.z / positionNormFactor);

        // Observe velocity of self
        float velocity_magnitude = (trHerder.position - myPosition).magnitude/decisionPeriod/Time.fixedDeltaTime;
        
        // Speeds above 10 are reported as 0, not clamped.
        if (velocity_magnitude > 10)
        {
            velocity_magnitude = 0;
        }

        sensor.AddObservation(velocity_magnitude/velocityNormFactor);

        // Must run after the speed is read, so the next call measures from here.
        myPosition = trHerder.position;
        
        // Observe position of all other herders
        for (int i = 0; i < otherHerders.Length; i++)
        {
            // Position of other herders
            sensor.AddObservation(otherHerders[i].transform.position.x / positionNormFactor);
            sensor.AddObservation(otherHerders[i].transform.position.z / positionNormFactor);

            // Velocity of other herders
            velocity_magnitude = (otherHerders[i].transform.position - otherHerderPosition[i]).magnitude/decisionPeriod/Time.fixedDeltaTime;
        
            if (velocity_magnitude > 10)
            {
                velocity_magnitude = 0;
            }

            sensor.AddObservation(velocity_magnitude/velocityNormFactor);

            otherHerderPosition[i] = otherHerders[i].transform.position;
        }

        // Observation position of containment area
        sensor.AddObservation(containmentArea.transform.position.x / positionNormFactor);
        sensor.AddObservation(containmentArea.transform.position.z / positionNormFactor);

        // A fixed-size block of 5 values per slot: x, z, vx, vz and a containment flag. Slots past
        // targets.Length are zero-filled, so the vector size depends on maxTargets, not on herd
        // size. Targets beyond maxTargets are never observed.
        for (int i = 0; i < maxTargets; i++)
        {
            if (i < targets.Length)
            {
                // Position of each target
                sensor.AddObservation(targets[i].transform.position.x / positionNormFactor);
                sensor.AddObservation(targets[i].transform.position.z / positionNormFactor);

                // Velocity of each target
                sensor.AddObservation(targets[i].velocity.x/velocityNormFactor);
                sensor.AddObservation(targets[i].velocity.z/velocityNormFactor);

                // 0 means contained and 1 means still outside.
                if (targets[i].gameObject.GetComponent<TargetMovement_Controller>().inContainmentArea)
                {
                    sensor.AddObservation(0f);
                }
                else
                {
                    sensor.AddObservation(1f);
                }
            }
            else
            {
                // Position of each target
                sensor.AddObservation(0f);
                sensor.AddObservation(0f);

                // Velocity of each target
                sensor.AddObservation(0f);
                sensor.AddObservation(0f);
                // This fifth zero fills the containment-flag slot.
                sensor.AddObservation(0f);
            }
        }
    }

    /// <summary>
    /// When behavior type is set to "Default" the network will be trained online.
    /// When behavior type is set to "Inference" the network will use the previous neural network.
    /// </summary>
    public override void OnActionReceived(ActionBuffers actionBuffers)
    {
        if (active == false)
        {
            return;
        }

        // Add small negative reward to provide a sense of urgency
        AddReward(-0.0001f);

        // Reward for containing/uncontaining target
        for (int i = 0; i < targets.Length; i++)
        {
            // Rewarded only when containment changes, with targetsContained holding the last seen
            // state. Both amounts are divided by the target count, so containing every target
            // totals 0.6. Losing one costs double, e.g. +0.2 and -0.4 per target with 3 targets.
            if (targets[i].gameObject.GetComponent<TargetMovement_Controller>().inContainmentArea != targetsContained[i])
            {
                if (targets[i].gameObject.GetComponent<TargetMovement_Controller>().inContainmentArea)
                {
                    AddReward(0.6f / targets.Length);
                    targetsContained[i] = true;
                }
                else
                {
                    AddReward(-1.2f / targets.Length);
                    targetsContained[i] = false;
                }
            }
        }

        // Actions 1..N map to targets[N-1].
        targetNumber = actionBuffers.DiscreteActions[0];

        if (targetNumber > 0 && targetNumber <= targets.Length)
        {
            currentTarget = targets[targetNumber-1].transform;
            return;
        }
        else
        {
            currentTarget = null;
            return;
        }
    }

    /// <summary>
    /// Gets a random target number
    /// </summary>
    private int GetTarget()
    {
        // The int overload of Random.Range excludes the maximum, so this returns
        // 0..targets.Length, matching the action encoding.
        return Random.Range(0, targets.Length + 1);
    }


    private float[] GetTargetDistancesFromContainmentArea()
    {
        float[] distances = new float[targets.Length];

        // Collect distance of all targets from the containment area
        for (int i = 0; i < targets.Length; i++)
        {
            distances[i] = Vector3.Distance(targets[i].transform.localPosition, containmentArea.transform.localPosition);
        }

        return distances;
    }

    private float[,] GetTargetDistancesFromHerders()
    {
        float[,] distances = new float[targets.Length, 1 + otherHerders.Length];

        // Collect distance of all targets from the current herder
        for (int i = 0; i < targets.Length; i++)
        {
            // Column 0 is this herder. Column j+1 is otherHerders[j].
            distances[i,0] = Vector3.Distance(targets[i].transform.localPosition, trHerder.localPosition);

            // distance from target to next herders
            for (int j = 0; j < otherHerders.Length; j++)
            {
                distances[i,j + 1] = Vector3.Distance(targets[i].transform.localPosition, otherHerders[j].transform.localPosition);
            }
        }

        return distances;
    }


    private float[] GetTargetDistances()
    {
        float[] distances = new float[targets.Length];

        // Collect distance of all targets from the current herder
        for (int i = 0; i < targets.Length; i++)
        {
            distances[i] = Vector3.Distance(targets[i].transform.localPosition, trHerder.localPosition);
        }

        return distances;
    }

    public override void Heuristic(in ActionBuffers actionsOut)
    {
        var discreteActionsOut = actionsOut.DiscreteActions;
        // 0 (no target) when no key is held. Keys are checked in this order and the first one held
        // wins.
        discreteActionsOut[0] = 0;

        if (Input.GetKey(KeyCode.RightArrow))
        {
            discreteActionsOut[0] = 3;
            return;
        }

        if (Input.GetKey(KeyCode.UpArrow))
        {
            discreteActionsOut[0] = 1;
            return;
        }

        if (Input.GetKey(KeyCode.DownArrow))
        {
            discreteActionsOut[0] = 2;
            return;
        }

        if (Input.GetKey(KeyCode.W))
        {
            discreteActionsOut[0] = 4;
            return;
        }

        if (Input.GetKey(KeyCode.S))
        {
            discreteActionsOut[0] = 5;
            return;
        }       
    }

    private int[] GetTargetOrder()
    {
        int[] target_order = new int[targets.Length];

        System.Array.Sort(GetTargetDistances(), target_order);

        return target_order;
    }

    
}
