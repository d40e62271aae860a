/*
 * Steers a herder each physics step with a second-order heading model. Yaw acceleration combines
 * damping on the previous turn, a pull toward a goal point set beyond the current target, and
 * angle- and distance-weighted pushes away from containment areas, obstacles, other targets and
 * other herders. The current target comes from one of three selector components, chosen by RLTS
 * and runSimulation, while neighbour lists come from FieldOfView or a simulation manager.
 * ActivateHerderAgent sets up the selector and an initial pause. After turning, the herder moves
 * forward at a speed that drops near the goal, with height pinned at 1.
 */
using UnityEngine;
using Photon.Pun;
public class Herder_DMPController : MonoBehaviour
{
    public RLTS_Hybrid_play_Manager RLTS_Hybrid_play_Manager;
    public RLTS_SimulationManager RLTS_SimulationManager;
    public float movementSpeed = 5f;
    /// <summary>
    /// Measured as distance from the world origin, not from the herder; it gates the slowdown near
    /// the goal and which non-selected targets repel.
    /// </summary>
    public float approachDistanceThreshold = 25f;
    public float goalDistanceApproachThreshold = 2.5f;
    /// <summary>
    /// Seconds spent turning without forward motion; ActivateHerderAgent sets it and IntegrateModel
    /// counts it down.
    /// </summary>
    public float movementPause = 0f;
    private Transform tr;
    private Rigidbody rb;
    public int herderNmmber = 0;

    public Transform[] targets;
    [HideInInspector]
    public Transform currentTarget;
    private Transform[] obstacles;
    private Transform[] otherHerders;
    private Transform[] containmentAreas;
    public Transform headingGoal;
    private Vector3 gLoc;
    /// <summary>
    /// Heading change applied in the previous physics step, in radians, which the damping term
    /// -b·aDx reads.
    /// </summary>
    private float aDx = 0;
    [HideInInspector]
    public iniModelSettings modelSettings = new iniModelSettings();
    public bool active = true;
    public bool RLTS = false;
    private TargetSelector targetSelector;
    private RL_TargetSelectionAgent rlTargetSelector;
    private DRL_TargetSelectionAgent drlTargetSelector;
    [HideInInspector]
    private FieldOfView fov;
    public bool runSimulation = false;
    /// <summary>
    /// Only the RL selector or the plain TargetSelector is fetched here; the DRL selector is
    /// fetched only in ActivateHerderAgent, which must run before FixedUpdate in that mode.
    /// </summary>
    public void Start()
    {
        tr = GetComponent<Transform>();
        rb = GetComponent<Rigidbody>();

        currentTarget = null;
        if (RLTS)
        {
            rlTargetSelector = GetComponent<RL_TargetSelectionAgent>();
        }
        else
        {
            targetSelector = GetComponent<TargetSelector>();
        }
        fov = GetComponent<FieldOfView>();

    }

    /// <summary>
    /// Fetches the selector for the current mode and sets its active flag. The pause before forward
    /// motion is 0 s for simulated RL runs and 1 s otherwise.
    /// </summary>
    public void ActivateHerderAgent()
    {
        if (RLTS)
        {
            if (runSimulation)
            {
                rlTargetSelector = GetComponent<RL_TargetSelectionAgent>();
                if (rlTargetSelector != null)
                    rlTargetSelector.active = true;
                movementPause = 0f;
            }
            else
            {
                 Debug.Log(" DRL Activate");
                 drlTargetSelector = GetComponent<DRL_TargetSelectionAgent>();
                 if (drlTargetSelector != null)
                 {
                     drlTargetSelector.active = true;
                     drlTargetSelector.ActivateHerderAgent();
                 }
                 movementPause = 1f;
            
            }
            
        }
        else
        {
            targetSelector = GetComponent<TargetSelector>();
            if (targetSelector != null)
                targetSelector.active = true;

            movementPause = 1f;
        }

        active = true;
    }
    private void FixedUpdate()
    {
        // Outside simulation, only the Photon master client runs the model.
        if (!runSimulation && !PhotonNetwork.IsMasterClient)
        {
            return;
        }

        if (!active)
        { return; }

        // Velocities are cleared each step, so the herder moves only through the transform changes
        // in IntegrateModel.
        rb.velocity = Vector3.zero;
        rb.angularVelocity = Vector3.zero;

        // The target is re-read from the active selector every step; a null target leaves the
        // herder still for this step.
        currentTarget = null;
        if (RLTS)
        {
            if (runSimulation)
            {
                currentTarget = rlTargetSelector.currentTarget;
            }
            else
            {
                
                currentTarget = drlTargetSelector.currentTarget;
             }
         }
         else
         {
             currentTarget = targetSelector.currentTarget;
         }


         IntegrateModel();
     }


     private void IntegrateModel()
     {
         if (!RLTS)
         { otherHerders = fov.visibleHerders.ToArray(); }
         else
         {
             otherHerders = null;
         }
         Vector3 target_location = Vector3.zero;
         if (currentTarget != null)
         {
             target_location = currentTarget.position;
             target_location.y = 0;
             // The goal lies offSet beyond the target on the ray from the world origin, at y = 0;
             // for example, a target at (10,0,0) with offSet 8.5 gives (18.5,0,0). A target at the
             // origin normalizes to zero, so the goal equals the target.
             gLoc = target_location + target_location.normalized * modelSettings.offSet;
             headingGoal.position = gLoc;
         }
         else { return; }

         Vector3 goalVector = gLoc - tr.position;
         // Angle from goal to forward, in radians: a goal on the right gives a negative angle, and
         // the minus sign on the goal term turns that into a positive yaw, a right turn.
         float goal_rel_angle = Mathf.Deg2Rad * Vector3.SignedAngle(goalVector, transform.forward, Vector3.up);

         float fieldMovement = 0f;
         float obstacleAngle = 0f;
         Vector3 obstacleVector = Vector3.zero;

         int num_targets;
         
         if (!RLTS)
         {
             num_targets = fov.visibleTargets.Count;
         }
         else
         {
             // In simulated RL runs the three-slot array is replaced below by the manager's
             // targets; otherwise at most the first three visible targets are used.
             num_targets = runSimulation ? 3 : Mathf.Min(3, fov.visibleTargets.Count);
             
         }
         targets = new Transform[num_targets];

         if (!RLTS)
         {
             for (int i = 0; i < num_targets; i++)
             {
                 targets[i] = fov.visibleTargets[i].transform;
             }
         }
         else if(runSimulation)
         {
             if (RLTS_SimulationManager != null)
             {
                 targets = RLTS_SimulationManager.targets;
             }
             else
             {
                 targets = RLTS_Hybrid_play_Manager.targets;
             }
         }
         else {
         
             for (int i = 0; i < num_targets; i++)
             {
                 targets[i] = fov.visibleTargets[i].transform;
             }
         }

         if (!RLTS)
         {
             obstacles = fov.visibleObstacles.ToArray();
             containmentAreas = fov.visibleContainmentAreas.ToArray();
         }
         else
         {
             obstacles = null;
             // RL modes use one containment area taken from the selector agent and no obstacles.
             containmentAreas = new Transform[1];
             
             if (runSimulation)
             {
                 containmentAreas[0] = GetComponent<RL_TargetSelectionAgent>().containmentArea;
             }
             else
             {
                 containmentAreas[0] = GetComponent<DRL_TargetSelectionAgent>().containmentArea;
             }

         }

         if (containmentAreas.Length != 0)
         {
             for (int i = 0; i < containmentAreas.Length; i++)
             {
                 obstacleVector = containmentAreas[i].position - tr.position;
                 obstacleAngle = Mathf.Deg2Rad * Vector3.SignedAngle(obstacleVector, transform.forward, Vector3.up);

                 // Each push has the form k·θ·exp(-c|θ|)·exp(-c'·d): zero straight ahead,
                 // strongest at θ = 1/c radians and fading with distance d. Its plus sign turns
                 // the heading away from the object.
                 fieldMovement += modelSettings.k_c * obstacleAngle * Mathf.Exp(-modelSettings.c6_c * Mathf.Abs(obstacleAngle)) * Mathf.Exp(-modelSettings.c7_c * obstacleVector.magnitude);
             }
         }

         if (obstacles != null)
         {
             for (int i = 0; i < obstacles.Length; i++)
             {
                 obstacleVector = obstacles[i].position - tr.position;
                 obstacleAngle = Mathf.Deg2Rad * Vector3.SignedAngle(obstacleVector, transform.forward, Vector3.up);

                 fieldMovement += modelSettings.k_o * obstacleAngle * Mathf.Exp(-modelSettings.c8_o * Mathf.Abs(obstacleAngle)) * Mathf.Exp(-modelSettings.c9_o * obstacleVector.magnitude);
             }
         }

         if (currentTarget != null)
         {
             obstacleVector = target_location - tr.position;
             obstacleAngle = Mathf.Deg2Rad * Vector3.SignedAngle(obstacleVector, transform.forward, Vector3.up);

             // The current target itself also repels, scaled by switching_function so the push
             // fades when the herder lines up with the target as seen from the origin.
             fieldMovement += modelSettings.k_t * obstacleAngle * Mathf.Exp(-modelSettings.c3_t * Mathf.Abs(obstacleAngle)) * Mathf.Exp(-modelSettings.c4_t * obstacleVector.magnitude) * switching_function();
         }

         if (targets.Length != 0)
         {
             for (int i = 0; i < targets.Length; i++)
             {
                 // Other targets repel only while farther than approachDistanceThreshold from the
                 // world origin.
                 if (targets[i] != currentTarget && Vector3.Magnitude(targets[i].position) > approachDistanceThreshold)
                 {
                     obstacleVector = targets[i].position - tr.position;
                     obstacleAngle = Mathf.Deg2Rad * Vector3.SignedAngle(obstacleVector, transform.forward, Vector3.up);

                     fieldMovement += modelSettings.k_o * obstacleAngle * Mathf.Exp(-modelSettings.c8_o * Mathf.Abs(obstacleAngle)) * Mathf.Exp(-modelSettings.c9_o * obstacleVector.magnitude);
                 }
             }
         }

         if (!RLTS && otherHerders.Length != 0)
         {
             for (int i = 0; i < otherHerders.Length; i++)
             {
                 obstacleVector = otherHerders[i].position - tr.position;
                 obstacleAngle = Mathf.Deg2Rad * Vector3.SignedAngle(obstacleVector, transform.forward, Vector3.up);
                 fieldMovement += modelSettings.k_o * obstacleAngle * Mathf.Exp(-modelSettings.c8_o * Mathf.Abs(obstacleAngle)) * Mathf.Exp(-modelSettings.c9_o * obstacleVector.magnitude);
             }
         }


         // The goal gain is exp(-c1_g·d) + c2_g, so it never falls below c2_g however far away the
         // goal is.
         float yawAcceleration = (-modelSettings.b * aDx) - modelSettings.k_g * goal_rel_angle * (Mathf.Exp(-modelSettings.c1_g * goalVector.magnitude) + modelSettings.c2_g) + fieldMovement;
         // Stored rather than summed, so each step turns by this step's acceleration times the
         // step length.
         aDx = yawAcceleration * Time.fixedDeltaTime;

         tr.Rotate(Vector3.up * (aDx * Mathf.Rad2Deg));

         // Near a goal whose target is within the threshold of the origin, speed is distance minus
         // 0.5, floored at zero, so d = 2 gives 1.5. Beyond 8 units it resets to 5, and in between
         // the previous speed is kept.
         if (goalVector.magnitude < goalDistanceApproachThreshold && Vector3.Magnitude(target_location) < approachDistanceThreshold)
         {
             movementSpeed = Mathf.Max(goalVector.magnitude, 0.5f) - 0.5f;
         }
         else if (goalVector.magnitude > 8f)
         {
             movementSpeed = 5f;
         }

         if (movementPause <= 0)
         {
             // The factor 1 - exp(-(d - 0.2)) slows motion as the goal nears; it is zero at d =
             // 0.2 and negative inside that distance.
             tr.position += transform.forward * (movementSpeed * (1f - Mathf.Exp(-(goalVector.magnitude - 0.2f)))) * Time.fixedDeltaTime;
         }
         else
         {
             movementPause -= Time.deltaTime;
         }
         tr.position = new Vector3(tr.position.x, 1.0f, tr.position.z);
     }

     private float sigmoid(float x)
     {
         return 1 / (1 + Mathf.Exp(-x));
     }

     /// <summary>
     /// Returns 1 only for strictly positive x, and 0 for zero and negatives.
     /// </summary>
     private float heaviside(float x)
     {
         if (x > 0)
         {
             return 1.0f;
         }
         else
         {
             return 0.0f;
         }
     }


     /// <summary>
     /// Angle in degrees between the target's and the herder's position vectors from the origin,
     /// passed through 1 - sigmoid(5 - |angle|). An angle of 0° gives about 0.007 and 10° about
     /// 0.993, so the target push acts once the herder leaves the target's ray.
     /// </summary>
     private float switching_function()
     {
         if (currentTarget == null)
         {
             return 1.0f;
         }
         else
         {
             float angle2 = Vector3.SignedAngle(currentTarget.position, transform.position, Vector3.up);
             float b = 5.0f;
             return 1f - sigmoid(b - Mathf.Abs(angle2));
         }
     }

     /// <summary>
     /// Keeps direct children only: GetComponentsInChildren also returns the parent and deeper
     /// descendants, which the parent check filters out.
     /// </summary>
     private Transform[] getChildren(GameObject parent)
     {
         Transform[] array = parent.GetComponentsInChildren<Transform>();
         Transform[] array1 = new Transform[parent.transform.childCount];
         int i = 0;
         foreach (Transform item in array)
         {
             if (item.parent == parent.transform)
             {
                 array1[i] = item;
                 i++;
             }
         }
         return array1;
     }
 }
