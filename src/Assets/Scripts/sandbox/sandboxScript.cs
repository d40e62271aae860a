/*
 * Each physics step logs the bearings of two spheres around the world origin, the smallest angle
 * between those bearings, and the signed angle from the A-to-B vector to A's forward in radians.
 * GetAngleToOrigin builds each bearing from the x-z arctangent, and AngleDiff folds their gap.
 */
using UnityEngine;


/// Reference
/// 1) https://docs.unity3d.com/ScriptReference/Vector3.html

public class sandbox : MonoBehaviour
{
    public Transform sphereA;
    public Transform sphereB;
    public Transform origin;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // FixedUpdate is called once per physics step
    void FixedUpdate()
    {
        float angleA = GetAngleToOrigin(sphereA.position);
        float angleB = GetAngleToOrigin(sphereB.position);
        float angleBetween = AngleBetweenAgents(sphereA.position, sphereB.position);
        Debug.Log("A: " + angleA);
        Debug.Log("B: " + angleB);
        Debug.Log("Diff: " + angleBetween);

        Vector3 gVector = sphereB.position - sphereA.position;

        // SignedAngle returns degrees about the up axis, so Deg2Rad converts it to radians.
        float gAngle = Mathf.Deg2Rad * Vector3.SignedAngle(gVector, sphereA.forward, Vector3.up);
        Debug.Log("gDir: " + gVector + "    gAngle: " + gAngle);

    }

    float NewAngleCalc(Vector3 target, Vector3 origin) {
        Vector3 dir=(target - origin).normalized;

        return Vector3.Angle(transform.forward, dir);
    }

    float AngleBetweenAgents(Vector3 agentA, Vector3 agentB) {
        float aAngle = GetAngleToOrigin(agentA);
        float bAngle = GetAngleToOrigin(agentB);

        return AngleDiff(bAngle, aAngle);
    }

    float GetAngleToOrigin(Vector3 pos) {
        float angle = 0;
        if (pos.x < 0) {
            // For negative x the arctangent is mirrored around 270; e.g. (-1,0,1) gives
            // 270-45=225, then -135 below, while (1,0,1) gives 90+45=135.
            angle = 270 - ((Mathf.Atan(pos.z/(-pos.x)))*(180/Mathf.PI));
        }else{
            angle = 90 + ((Mathf.Atan(pos.z/pos.x))*(180/Mathf.PI));
        }

        if (angle > 180) {
            angle -= 360;
        }
        return angle;
    }

    float AngleDiff(float angleA, float angleB) {
        float diff = Mathf.Abs(angleA - angleB);

        // Gaps over 180 wrap the other way: 135 and -135 differ by 270, returned as 90.
        if (diff > 180) {
            return 360 - diff;
        }
        return diff;
    }
}
