/*
 * Periodically scans for herders, targets, containment areas and obstacles around this object and
 * keeps the ones inside a view cone in four public lists. A coroutine started in Start rescans
 * every updateDelay seconds. Each scan clears its list and refills it from a sphere overlap,
 * filtered by layer mask and by angle from the forward direction. Readers therefore see a snapshot
 * up to updateDelay old. Visible targets are stored as TargetInfo records.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FieldOfView : MonoBehaviour
{
    public float viewRadius;
	/// <summary>
	/// Full cone width in degrees; a hit counts only when its angle from forward is strictly below
	/// half of it, so 90 keeps up to 45 degrees either side and 0 keeps nothing.
	/// </summary>
	[Range(0,360)]
	public float viewAngle;

    public LayerMask herderMask;
	public LayerMask targetMask;
	public LayerMask obstacleMask;
    public LayerMask containmentAreaMask;

    public float updateDelay = 0.1f;

    public List<Transform> visibleHerders = new List<Transform>();
    public List<TargetInfo> visibleTargets = new List<TargetInfo>();
	public List<Transform> visibleObstacles = new List<Transform>();
    public List<Transform> visibleContainmentAreas = new List<Transform>();
    // Start is called before the first frame update
    void Start()
    {
        StartCoroutine(FindObjects());
    }

    IEnumerator FindObjects()
	{
		while (true) 
		{
			// The wait comes first, so the lists stay empty until the first delay has passed.
			yield return new WaitForSeconds(updateDelay);
			FindVisibleHerders();
			FindVisibleTargets();
			FindVisibleContainmentAreas();
			FindVisibleObstacles();
		}
	}

	/// <summary>
	/// Turns a heading in degrees into a flat unit vector on the XZ plane: 0 gives (0,0,1) and 90
	/// gives (1,0,0). A local angle first has this object's yaw added.
	/// </summary>
	public Vector3 DirectionFromAngle(float angleInDegress, bool angleIsGlobal)
	{
		if (!angleIsGlobal)
		    angleInDegress += transform.eulerAngles.y;
		    
		return new Vector3 (Mathf.Sin (angleInDegress * Mathf.Deg2Rad) , 0, Mathf.Cos (angleInDegress * Mathf.Deg2Rad));
	}

    void FindVisibleHerders()
	{
        // Clear list from previous iteration
        visibleHerders.Clear();

        // Find all herders within a radius
        Collider[] herdersInViewRadius = Physics.OverlapSphere(transform.position, viewRadius, herderMask);

		for (int i = 0; i < herdersInViewRadius.Length; i++)
		{
			Transform herder = herdersInViewRadius[i].transform;
			Vector3 dirToHerder = (herder.position - transform.position).normalized;
			
			// The sphere also finds this herder's own collider, so a hit whose transform is this
			// object's is skipped.
			if (herder != gameObject.transform && Vector3.Angle(transform.forward, dirToHerder) < viewAngle / 2)
			{
                visibleHerders.Add(herder);
			}
		}
	}

    void FindVisibleTargets()
	{
        // Clear list from previous iteration
        visibleTargets.Clear();

        // Find all targets within a radius
        Collider[] targetsInViewRadius = Physics.OverlapSphere(transform.position, viewRadius, targetMask);

        //  Add targets that are within field of view to list of visible targets
		for (int i = 0; i < targetsInViewRadius.Length; i++) // For each of the found targets
		{
			Transform target = targetsInViewRadius[i].transform;
			Vector3 dirToTarget = (target.position - transform.position).normalized;

			if (Vector3.Angle(transform.forward, dirToTarget) < viewAngle / 2)
			{
                TargetMovement_Controller targetController = target.GetComponent<TargetMovement_Controller>();

                // The contained flag is copied at scan time and does not follow the target
                // afterwards.
                TargetInfo targetInfo = new TargetInfo(targetController.targetNumber, target.transform, targetController.inContainmentArea);

                visibleTargets.Add(targetInfo);
			}
		}
	}

    void FindVisibleObstacles()
	{
        visibleObstacles.Clear();

        // Find all trees, houses, and fences within a radius
        Collider[] obstaclesInViewRadius = Physics.OverlapSphere(transform.position, viewRadius, obstacleMask);

        //  Add all visible obstacles to list
		for (int i = 0; i < obstaclesInViewRadius.Length; i++)
		{
			Transform obstacle = obstaclesInViewRadius[i].transform;
			Vector3 dirToObstacle = (obstacle.position - transform.position).normalized;

			if (Vector3.Angle(transform.forward, dirToObstacle) < viewAngle / 2)
			{
                visibleObstacles.Add(obstacle);
			}
		}
	}

    void FindVisibleContainmentAreas()
	{
        visibleContainmentAreas.Clear();

        // Find all containment areas within a radius
        Collider[] containmentAreasInViewRadius = Physics.OverlapSphere(transform.position, viewRadius, containmentAreaMask);

        //  Add all visible containment areas to list
		for (int i = 0; i < containmentAreasInViewRadius.Length; i++)
		{
			Transform containmentArea = containmentAreasInViewRadius[i].transform;
			Vector3 dirToContainmentArea = (containmentArea.position - transform.position).normalized;

			if (Vector3.Angle(transform.forward, dirToContainmentArea) < viewAngle / 2)
			{
                visibleContainmentAreas.Add(containmentArea);
			}
		}
	}

}

/// <summary>
/// Snapshot of one visible target: its number, its transform and whether it was in a containment
/// area when scanned.
/// </summary>
public class TargetInfo
{

    public int targetNumber;
    public Transform transform;
    public bool contained;

    public TargetInfo (int targetNumber, Transform transform, bool contained)
    {
        this.targetNumber = targetNumber;
        this.transform = transform;
        this.contained = contained;
    }
}
