using UnityEngine;
using Unity.MLAgents;
using Unity.MLAgents.Sensors;
using Unity.MLAgents.Actuators;

/*
RL_TargetSelectionAgent
    - colleciton of functions used to query the ML-Agents framework
*/

public class RL_TargetSelectionAgent : Agent {

    public int maxTargets = 5;

    public float positionNormFactor = 80.5f;    //normalize positions to between 0 and 1 based on rotated arena bounds (used as the ML-Agents state for learning)
    public float velocityNormFactor = 5.0f;     //normalize velocity to up to 5.0 m/s could improve on this (used as ML-Agents state)
    public Rigidbody[] otherHerders;            //array of rigidbodies for other herd dog (single dog = N-1 Agent version of observation space)
    Rigidbody[] targets;                        //array of target rigidbodies (from TargetMovementController)
    bool[] targetsContained;                    //array to track if targets have been contained for reward calculation
    Transform trHerder;                         //this agent's transform (this script attached to this agent's GameObject)
    Rigidbody rbHerder;                         //this Rigidbody is used by the script to apply force to move this Agent physically
    public Transform containmentArea;           //the target containment area
    public int targetNumber;                    //the targetNumber being pursued (0 means nothing being pursued)
    public bool active;                         //activate the ML-Agent

    //decison variables
    int[] targetorder;                          //stores the index/number of each target based on how close they are to the center
    Vector3 myPosition;                         //used to check distance change for my position
    Vector3[] yourPosition;                     //used to check distance change for your position (each other herder)
    [HideInInspector]
    public Transform currentTarget;             //set the coordinates of the current target for master control script

    //ML-Agents references
    float decisionPeriod;                         //based on interaction with heder agent in editor and Inspector update time to send observations to model

    /// <summary>
    /// GenericRLTargetSelectionAgent:  Upon the agent's first activation, obtain the key references (this class is agnostic to the Number Targets
    /// or Number Obstacles, because it simply cares about how many targets it sees for the current observation and how 
    /// to react (scaffolded curriculum could apply).
    /// </summary>
    public override void Initialize() {
        // can't use Start() (yet at least) for ML-Agents, use Initialize() instead.  
        trHerder = transform;       //set a reference to this agent's transform component
        rbHerder = GetComponent<Rigidbody>();       //set a reference to the Rigidbody on this agent's GameObject

        //get the decision period from the DecisionRequestor Components
        decisionPeriod = gameObject.GetComponent<Unity.MLAgents.DecisionRequester>().DecisionPeriod;
        //obtain the initial positions
        myPosition = trHerder.position;
        yourPosition = System.Array.ConvertAll(otherHerders, herder => herder.position);
    }

    /// <summary>
    /// On each over-arching episode, the RL_TargetSelectionAgent must reset by switching the target to zero (the cue to the master 
    /// for targetNumber 0) and the currentTarget to null
    /// </summary>
    public override void OnEpisodeBegin() {
        targetNumber = 0;
        currentTarget = null;
    }

    ///<summary>
    /// after all other stuff is instatiated, the master will call this to obtain references to the Target bodies
    /// targetsContained stores a flag for when a target is in the containment area so we can determine when it enters and when it exits
    ///</summary>
    public void SetTargets(GameObject herd) {
        targets = herd.GetComponentsInChildren<Rigidbody>();
        targetsContained = new bool[targets.Length];
    }

    /// <summary>
    /// GenericRLTargetSelectionAgent: This CollectObservations method is used to query the environment/state by the DecisionRequestor for a choice
    /// for this agent.  Rather than a bunch of datapoints, a single question is asked, what should I do.  The model is a mult-layer network
    /// that has been trained through reinforcement learning using the Unity.MLAgents framework.
    /// </summary>
    /// <param name="sensor"></param>
    public override void CollectObservations(VectorSensor sensor) {
        if (!active) {
            return;
        }
        //add observation for (x,z) coordinates of this agent and also the approximate speed 
        sensor.AddObservation(trHerder.position.x / positionNormFactor);
        sensor.AddObservation(trHerder.position.z / positionNormFactor);

        //get the velocity as approximate based on distance moved in the FixedUpdate from 1.0f/50.0f
        float velocity = (trHerder.position - myPosition).magnitude / decisionPeriod / Time.fixedDeltaTime;
        if ((velocity > 10.0f))
            velocity = 0.0f;
        sensor.AddObservation(velocity / velocityNormFactor);

        //update the position tracker for veloicty calc
        myPosition = trHerder.position;

        // add observations for each other herder dog agents 
        for (int j = 0; j < otherHerders.Length; j++) {
            //herder coord
            sensor.AddObservation(otherHerders[j].transform.position.x / positionNormFactor);
            sensor.AddObservation(otherHerders[j].transform.position.z / positionNormFactor);
            //herder speed   
            velocity = (otherHerders[j].transform.position - yourPosition[j]).magnitude / decisionPeriod / Time.fixedDeltaTime;
            
            if ((velocity > 10.0f)) {
                velocity = 0.0f;
            }
            sensor.AddObservation(velocity / velocityNormFactor);

            //update the tracker
            yourPosition[j] = otherHerders[j].transform.position;
        }

        //Containment Zone observations
        sensor.AddObservation(containmentArea.transform.position.x / positionNormFactor);
        sensor.AddObservation(containmentArea.transform.position.z / positionNormFactor);
    
        // add observations for each of the targets
        // since the number of observations has to be fixed, dummy observations fill in when other target obs are
        // not available in this episode, new episodes one or more of these sets of observations will change 

        //add observations for each of the targets
        for (int j = 0; j < maxTargets; j++) {
            if (j < targets.Length) {   //Note: max is 5 so if 4 targets, the last observation set will be empty
                //add the observation for the target position (x, z) normalized
                sensor.AddObservation(targets[j].transform.position.x / positionNormFactor);
                sensor.AddObservation(targets[j].transform.position.z / positionNormFactor);

                //add the observations for the target velocity (x, z components only) normalized
                sensor.AddObservation(targets[j].velocity.x / velocityNormFactor);
                sensor.AddObservation(targets[j].velocity.z / velocityNormFactor);

                //add the observation for the target containment (0 if contained, 1 if not contained)
                if(targets[j].gameObject.GetComponent<TargetMovement_Controller>().inContainmentArea == true){
                    sensor.AddObservation(0f);
                } else {
                    sensor.AddObservation(1f);
                }    
                
            } else {                                                                //if we don't have 5 targets
                //add the zeroed out observation set to be sure the number of obs doesn't change
                sensor.AddObservation(0f);
                sensor.AddObservation(0f);
                sensor.AddObservation(0f);
                sensor.AddObservation(0f);
                sensor.AddObservation(0f);

            }
        }
    }

    /// <summary>
    /// Each decision adds a small -0.0001f penalty, rewards each target that enters the containment area and penalizes each
    /// target that leaves it.  The discrete action selects the current target (0 means no target).
    /// </summary>
    /// <param name="actionBuffers"></param>
    public override void OnActionReceived(ActionBuffers actionBuffers) {
        if (!active) {
            return;
        }

        //add a small negative reward per action, which helps make this not last forever
        AddReward(-0.0001f);
        //check the target containment status
        for (int j = 0; j < targets.Length; j++) {
            //target contained event and during containment
            if (targets[j].gameObject.GetComponent<TargetMovement_Controller>().inContainmentArea != targetsContained[j]){
                if (targets[j].gameObject.GetComponent<TargetMovement_Controller>().inContainmentArea) {
                    AddReward(0.6f / targets.Length);               //total reward over all targets = 0.6
                    targetsContained[j] = true;
                    continue;
                } else {
                    AddReward(-1.2f / targets.Length);              //outside target containment area has higher magnitude than containment to discourage
                    targetsContained[j] = false;                    //total penalty over all targets = -1.2
                   continue;
                } 
            }
        }

        //interpret the discrete action received
        targetNumber = actionBuffers.DiscreteActions[0];
        if ((targetNumber > 0) && (targetNumber <= targets.Length)) {
            currentTarget = targets[targetNumber - 1].transform;        //Note: target value is 1 higher than the index (0 is all false which is go nowhere)
        } else {
            currentTarget = null;
        }
    }

    //used as a control in the experimental data
    ///<summary>
    /// Random target selection (for comparison purposes)
    /// 
    /// 1-up for max bounds because Random.Range is 0 inclusive and 1 exclusive, so we add one here.  As a reminder,
    /// we use 0 as the indicator to not move on every target for this script.  So, if we have targets.Length = 5
    /// and we return Random.Range(0, 6) then the return is one of [0, 1, 2, 3, 4, or 5] with 1/6 probability
    ///</summary>
    int GetTarget() {
        return Random.Range(0, targets.Length + 1);
    }

    /// <summary>
    /// OPTION 1) "The Closer to the Target Center of Containment Zone, the better the chance the Herder is headed 
    ///             in the correct direction"
    ///     
    ///     This score indicates how close the target is to the center of the containment area.  Closer to the center
    ///     means the higher the likelihood that the target is close to the containment area (and the agent has already 
    ///     passed the target.
    ///     
    ///     OBSERED PURSUANTCE AMONG 2-DOG FIRST PERSON TRIALS:  Several of the dogs would pull 
    ///     a move farther out from the containment area to heard a target into the cage.  This observation resulted in a situation
    ///     in which if we followed option 1, this action would lead to a high score and would be reinforced, which would not be
    ///     a desirable result.
    /// </summary>
    //returns an array of the distances of each target from the containment area
    float[] GetTargetDistancesFromContainmentArea() {
        float[] containmentDistance = new float[targets.Length];

        for (int j = 0; j < targets.Length; j++) {
            containmentDistance[j] = Vector3.Distance(targets[j].transform.localPosition, containmentArea.transform.localPosition);
        }

        return containmentDistance;
    }

    /// <summary>
    /// OPTION 2) "The Closer each Target is to Any Herding Dog, the better the chance the "this" Herder is heading 
    ///             in the correct direction
    ///     
    ///     In an N-1 context, this option is straightforward to extend, since this agent is given observations of all the other 
    ///     herding dogs.
    /// </summary>
    float[,] GetTargetDistancesFromHerders() {
        float[,] herderDistance = new float[targets.Length, 1 + otherHerders.Length];      //add one to the herder agents for this agent's distance

        for (int j = 0; j < targets.Length; j++) {
            herderDistance[j, 0] = Vector3.Distance(targets[j].transform.localPosition, trHerder.localPosition);
            for (int k = 0; k < otherHerders.Length; k++) {
                herderDistance[j, k + 1] = Vector3.Distance(targets[j].transform.localPosition, otherHerders[k].transform.localPosition);
            }
        }

        return herderDistance;
    }

    /// <summary> 
    /// OPTION 3) "The Closer each Target is to This Herding Dog, the better the chance this "Herder" is closer to the target"
    ///     
	///     One way to mitigate the effect of option 1 observed by allowing the herder to always go to the closest target.
    ///     This option forces the herders to move to farther targets and really increases the focus on moving the targets
    ///     into the containment area.
    /// </summary>
    //returns an array of the distances of each target from the herder agent
    float[] GetTargetDistances() {
        float[] herderDistance = new float[targets.Length];

        for (int j = 0; j < targets.Length; j++) {
            herderDistance[j] = Vector3.Distance(targets[j].transform.localPosition, trHerder.localPosition);
        }
        return herderDistance;
    }

    /// <summary>   We use this for testing and evaluation
    /// Hueristic guides the Agent player action input and hardcode the decisions for training or evaluation purposes (NOT USED TO TRAIN)
    /// - Up, Down and Right arrow keys select targets 1, 2 and 3
    /// - W key selects target 4
    /// - S key selects target 5
    /// </summary>
    public override void Heuristic(in ActionBuffers actionsOut) {
        var discreteActions = actionsOut.DiscreteActions;
        discreteActions[0] = 0;
        if (Input.GetKey(KeyCode.RightArrow)) {
            discreteActions[0] = 3;     //right
            return;
        }

        if (Input.GetKey(KeyCode.UpArrow)) {
            discreteActions[0] = 1;     //up
            return;
        }

        if (Input.GetKey(KeyCode.DownArrow)) {
            discreteActions[0] = 2;     //down
            return;
        }

        //use W to select target 4
        if (Input.GetKey(KeyCode.W)) {
            discreteActions[0] = 4;
            return;
        }

        //use S to select target 5
        if (Input.GetKey(KeyCode.S)) {
            discreteActions[0] = 5;
            return;
        }
    }

    //returns the target indices sorted by their distance from this herder agent
    private int[] GetTargetOrder() {
        int[] result = new int[targets.Length];
        for (int j = 0; j < result.Length; j++) {
            result[j] = j;
        }

        //sort the target indices by the distances between this herder agent dog and the targets
        System.Array.Sort(GetTargetDistances(), result);

        return result;
    }
}
