/*
 * While active, picks the nearest uncontained target among its FieldOfView's visible targets as
 * currentTarget, once per fixed step.
 */
using UnityEngine;

public class TargetSelector : MonoBehaviour
{
    public bool active = false;
    [HideInInspector]
    public Transform currentTarget;
    private FieldOfView fov;

    private void Start()
    {
        fov = GetComponent<FieldOfView>();
    }

    // Always go to the closest visible target that is not yet contained
    private void FixedUpdate()
    {
        if (!active)
        { return; }

        // Cleared first, so it stays null whenever no visible target is uncontained.
        currentTarget = null;
        float closestDistance = float.MaxValue;
        foreach (TargetInfo target in fov.visibleTargets)
        {
            float distance = Vector3.Distance(target.transform.position, transform.position);
            if (!target.contained && distance < closestDistance)
            {
                closestDistance = distance;
                currentTarget = target.transform;
            }
        }
    }
}
