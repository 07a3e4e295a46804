/*
 * Static helpers that average the positions, forward vectors or rotations of the game objects in a
 * list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EldeVia.CAT
{
    public class TransformUtil
    {
        public static Vector3 AveragePosition(List<GameObject> objectList)
        {
            Vector3 averagePosition = Vector3.zero;
            for (int i = 0; i < objectList.Count; i++)
            {
                averagePosition += objectList[i].transform.position;
            }
            // An empty list makes this divide by a zero count.
            averagePosition /= objectList.Count;
            return averagePosition;
        }

        public static Vector3 AverageForwardVector(List<GameObject> objectList)
        {
            Vector3 averagePosition = Vector3.zero;
            for (int i = 0; i < objectList.Count; i++)
            {
                averagePosition += objectList[i].transform.forward;
            }
            // The sum is not normalized, so differing facings shorten the result; forward and back
            // average to the zero vector.
            averagePosition /= objectList.Count;
            return averagePosition;
        }

        public static Quaternion AverageRotation(List<GameObject> objectList)
        {
            Quaternion quat = new Quaternion(0, 0, 0, 0);
            for (int i = 0; i < objectList.Count; i++)
            {
                // A running slerp with weight 1/(i+1): the first rotation fully replaces the zero
                // start, the second blends at 1/2 and the third at 1/3. This keeps an incremental
                // average. An empty list returns (0,0,0,0).
                quat = Quaternion.Slerp(quat, objectList[i].transform.rotation, 1f / (i + 1));
            }
            return quat;
        }
    }
}
