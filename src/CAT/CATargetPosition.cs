/*
 * Turns a target description into world positions: the mouse position when useMouse is set, the
 * bare offset for the Effector type, and otherwise each resolved target's transform position plus
 * an offset. The offset is computed anew for each position, so with randomizeOffset every target
 * gets its own random scaling.
 */
using System;
using EldeVia.CAT.Values;
using UnityEngine;
using System.Collections.Generic;

namespace EldeVia.CAT
{

    /// <summary>
    /// Class for identifying the target position of an action.
    /// </summary>
    [Serializable]
    public class CATargetPosition : CATarget
    {
        /// <summary>
        /// Read only when useOffset is set; randomizeOffset scales it per axis.
        /// </summary>
        public Vector3Value offset;
        public bool useOffset = false;
        public bool useMouse  = false;
        public bool raycast  = false;
        public bool randomizeOffset = false;

        public CATargetPosition()
        {

        }

        /// <summary>
        /// Get all positions from the targets specified by the Target data of this class
        /// </summary>
        /// <param name="context">The context.</param>
        /// <returns></returns>
        public List<Vector3> GetPositions(CATContext context)
        {
            List<Vector3> ret = new List<Vector3>();
            if (useMouse)
            {
                ret.Add(PositionFromMouse + GetOffset(context) );
            }
            else
            {
                // GetTargets has no Effector case, so for this type the position is given by the
                // offset alone.
                if (type == CATargetType.Effector)
                {
                    ret.Add(GetOffset(context));
                    return ret;
                }

                WithTargets(context, (obj) =>
                {
                    ret.Add(obj.transform.position + GetOffset( context ));
                });                     
            }
            return ret;
        }

        /// <summary>
        /// Iterate through every position specified by this Class's Target data, calling fn on them.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="fn">The function to call on each position.</param>
        public void WithPositions(CATContext context, Action<Vector3> fn)
        {
            if (useMouse)
            {
                fn.Invoke(PositionFromMouse + GetOffset(context));                
            }
            else
            {
                // After the bare offset, WithTargets still runs, but it adds nothing for Effector
                // because no targets resolve.
                if (type == CATargetType.Effector)
                {
                    fn( GetOffset( context ));
                }
                WithTargets(context, (obj) =>
                {
                    fn(obj.transform.position + GetOffset(context));
                });
            }
                                         
        }

        public void WithTargetsAndPositions(CATContext context, Action<GameObject, Vector3> fn)
        {
            if (useMouse)
            {
                fn(null, PositionFromMouse + GetOffset(context));                
            }
            else
            {
                if (type == CATargetType.Effector )
                {
                    fn(null, GetOffset( context));
                }

                WithTargets(context, (obj) =>
                {
                    fn(obj, obj.transform.position + GetOffset(context));
                });                
            }
        }

        /// <summary>
        /// Gets the position from mouse.
        /// </summary>
        /// <value>The position from mouse.</value>
        public Vector3 PositionFromMouse
        {
            get
            {
                // Input.mousePosition is in screen pixels.
                Vector3 pos = Input.mousePosition;
                if (raycast)
                {
                    RaycastHit hit;
                    // Rays reach up to 1000 units from the main camera; on a miss, pos keeps the
                    // raw screen coordinates.
                    if (Physics.Raycast(Camera.main.ScreenPointToRay(pos), out hit, 1000))
                    {
                        pos = hit.point;
                    }

                   
                }
                else
                {
                    // The y coordinate is mirrored against the screen height before conversion and
                    // negated after it, and z places the point 10 units in front of the camera.
                    pos.z = 10.0f; //distance of the plane from the camera
                    pos.y = Camera.main.pixelHeight - pos.y;
                    pos = Camera.main.ScreenToWorldPoint(pos);
                    pos.y = -pos.y;
                }
                return pos;
            }
        }

        public Vector3 GetOffset(CATContext context)
        {
            if ( !useOffset )
                return Vector3.zero;

            Vector3 ret = useOffset ? offset.GetValue(context) : Vector3.zero;
            if (randomizeOffset)
            {
                // Scale multiplies component by component by a random point in the unit sphere, so
                // each axis shrinks and may change sign: (2, 0, 4) times (0.5, -0.3, 0.1) gives
                // (1, 0, 0.4).
                ret.Scale(UnityEngine.Random.insideUnitSphere);
            }

            return ret;
        }

        /// <summary>
        /// Gets the first position specified by this Class's Target data.
        /// </summary>
        /// <value>The first position.</value>
        public Vector3 FirstPosition( CATContext context )
        {
            List<Vector3> positions = GetPositions(context);
            // Vector3.zero is returned when nothing resolves, which cannot be told apart from a
            // real position at the origin.
            if (positions.Count == 0)
                return Vector3.zero;
            return positions[0];
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> ret = base.Validate();

            if (randomizeOffset)
            {
                // Checked only when the offset's reference target type is Effector and its literal
                // value has zero length, since scaling a zero vector by the random factor still
                // gives zero.
                if ( offset.referenceTarget.type == CATargetType.Effector && useOffset && offset.value.magnitude == 0.0f)
                    ret.Add(ValidationResult.Warning(null, "CATargetPosition", "Randomize offset set but offset is not. Result will be no effect."));
            }
            return ret;
        }
    }
}
