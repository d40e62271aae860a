// Stand-in for Unity ML-Agents (Unity.MLAgents, .Sensors, .Actuators). There is no trained model and no
// trainer here, and an ML-Agents agent with neither decides by its Heuristic: every DecisionPeriod fixed steps
// the DecisionRequester makes its agent collect observations, fill its actions by Heuristic and act on them.
using System.Collections.Generic;
using UnityEngine;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Sensors;

namespace Unity.MLAgents
{
    public class Agent : MonoBehaviour
    {
        float stepReward;
        float cumulativeReward;

        protected virtual void OnEnable()
        {
            Initialize();
            OnEpisodeBegin();
        }

        public virtual void Initialize() { }
        public virtual void OnEpisodeBegin() { }
        public virtual void CollectObservations(VectorSensor sensor) { }
        public virtual void OnActionReceived(ActionBuffers actionBuffers) { }
        public virtual void Heuristic(in ActionBuffers actionsOut) { }

        public void AddReward(float increment)
        {
            stepReward += increment;
            cumulativeReward += increment;
        }

        public void SetReward(float reward)
        {
            cumulativeReward += reward - stepReward;
            stepReward = reward;
        }

        public float GetCumulativeReward() => cumulativeReward;

        public void EndEpisode()
        {
            stepReward = cumulativeReward = 0f;
            OnEpisodeBegin();
        }

        internal void Decide()
        {
            stepReward = 0f;
            CollectObservations(new VectorSensor());
            // Actions here are one discrete branch holding a single 0 before Heuristic; real
            // ML-Agents sizes the buffers from the behaviour's action spec.
            ActionBuffers actions = new ActionBuffers(new int[1]);
            Heuristic(in actions);
            OnActionReceived(actions);
        }
    }

    public class DecisionRequester : MonoBehaviour
    {
        public int DecisionPeriod = 5;
        int stepCount;

        void FixedUpdate()
        {
            // Only decision steps act in this stub. Real ML-Agents, with
            // TakeActionsBetweenDecisions on by default, also repeats the last action on the steps
            // between decisions.
            if (stepCount++ % DecisionPeriod == 0)
                GetComponent<Agent>().Decide();
        }
    }
}

namespace Unity.MLAgents.Sensors
{
    public class VectorSensor
    {
        public readonly List<float> observations = new List<float>();

        public void AddObservation(float observation) => observations.Add(observation);
    }
}

namespace Unity.MLAgents.Actuators
{
    // One discrete branch.
    public readonly struct ActionBuffers
    {
        public ActionBuffers(int[] discreteActions) { DiscreteActions = new ActionSegment<int>(discreteActions); }

        public ActionSegment<int> DiscreteActions { get; }
    }

    public readonly struct ActionSegment<T> where T : struct
    {
        readonly T[] array;

        public ActionSegment(T[] array) { this.array = array; }

        public T this[int index]
        {
            get => array[index];
            set => array[index] = value;
        }
    }
}
