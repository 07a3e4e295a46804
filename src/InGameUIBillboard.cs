/*
 * Each frame, turns this object to face the same way as the main camera.
 */
using UnityEngine;

public class InGameUIBillboard : MonoBehaviour
{
    private Transform camTrans;
    
    void Awake()
    {
        // The camera is cached once, so a later change of main camera is not followed.
        camTrans = Camera.main.transform;
    }

    void LateUpdate()
    {
        this.transform.forward = camTrans.transform.forward;
    }
}
