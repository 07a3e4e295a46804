using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Extensions;
using EldeVia.CAT.Values;
using UnityEngine;

namespace EldeVia.CAT
{
    [CATegory("Action/Lighting")]
    public class SetLightColorAction : SetColorAction<Light>
    {
        protected override void SetColorToComponent(Light component, Color color)
        {
            component.color = color;
        }

        /// <summary>
        /// Only objects that have a Light are recorded; their current color is stored per component
        /// so it can be restored.
        /// </summary>
        protected override void ExtractColorFromComponent(GameObject obj)
        {
            Light light = obj.GetComponent<Light>();

            if (light != null)
                originalComponents.Add(light, light.color);
        }
    }

    /// <summary>
    /// Modifies the range of the target Light objects.
    /// </summary>
    [CATegory("Action/Lighting")]
    [CATDescription("Sets the range of a Light object.",
        "target: The Light object you want to set the range of.",
        "range: The new range to set.",
        "revertOnStop: Should the previous range be reset when the Action stops?")]
    public class SetLightRangeAction : CATAction
    {
        [Tooltip("The Light object you want to set the range of.")]
        public CATarget target;
        [Tooltip("The new range to set.")]
        public FloatValue range;
        [Tooltip("Should the previous range be reset when the Action stops?")]
        public bool revertOnStop;

        /// <summary>
        /// Parallel to originalLights: entry i holds the range read from originalLights[i] before
        /// it changed.
        /// </summary>
        private List<float> originalRanges;
        private List<Light> originalLights;

        public override bool IsContinuous { get { return revertOnStop; } }
        public override bool IsInstant { get { return !revertOnStop; } }

        public override Deferred Run(CATContext context)
        {
            //If we are about to set the container to busy then we must be in an inactive state so we should setup.
            if (IsRunning)
                return base.Run(context);

            Deferred deferred = base.Run(context);

            originalLights = new List<Light>();
            originalRanges = new List<float>();

            target.WithTargets(context, (obj) =>
            {
                Light light = obj.GetComponent<Light>();

                // Objects without a Light are skipped silently and never recorded.
                if (light != null)
                {
                    originalLights.Add(light);
                    // Read before the write below, or the revert would restore the new range.
                    originalRanges.Add(light.range);

                    light.range = range.GetValue(context);
                }
            });

            //If we don't revert on stop we no longer need the container to be in an "on" state so we can call the stop method immediately.
            if (!revertOnStop)
                Stop();

            return deferred;
        }

        public override bool Stop()
        {
            // Returns false when not running so the revert happens at most once per run.
            if (!IsRunning)
                return false;

            if (revertOnStop)
            {
                for (int i = 0; i < originalLights.Count; i++)
                {
                    originalLights[i].range = originalRanges[i];
                }
            }

            return base.Stop();
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();

            results.AddRange(ValidateField("target"));
            results.AddRange(ValidateField("range"));

            // Unlike the animation actions there is no null check on target here.
            if (target.type == CATargetType.None)
                results.Add(ValidationResult.Warning(this, "target", "No target is specified so nothing will happen."));

            return results;
        }
    }

    /// <summary>
    /// Modifies the intensity of the target Light objects.
    /// </summary>
    [CATegory("Action/Lighting")]
    [CATDescription("Sets the intensity of a Light object.",
        "target: The Light object you want to set the intensity of.",
        "intensity: The new intensity to set.",
        "revertOnStop: Should the previous intensity be reset when the Action stops?")]
    public class SetLightIntensityAction : CATAction
    {
        [Tooltip("The Light object you want to set the intensity of.")]
        public CATarget target;
        [Tooltip("The new intensity to set.")]
        public FloatValue intensity;
        [Tooltip("Should the previous intensity be reset when the Action stops?")]
        public bool revertOnStop;

        private List<float> originalValues;
        /// <summary>
        /// GameObjects are stored rather than Lights, so Stop looks up the Light again when
        /// restoring.
        /// </summary>
        private List<GameObject> originalTargets;

        public override bool IsContinuous { get { return revertOnStop; } }
        public override bool IsInstant { get { return !revertOnStop; } }

        public override Deferred Run(CATContext context)
        {
            //If we are about to set the container to busy then we must be in an inactive state so we should setup.
            if (IsRunning)
                return base.Run(context);

            Deferred deferred = base.Run(context);

            originalValues = new List<float>();
            originalTargets = new List<GameObject>();

            target.WithTargets(context, (obj) =>
            {
                Light light = obj.GetComponent<Light>();

                // Unlike the other light actions, an object without a Light logs a warning instead
                // of being skipped silently.
                if (light != null)
                {
                    originalTargets.Add(obj);
                    originalValues.Add(light.intensity);
                    light.intensity = intensity.GetValue(context);
                }
                else
                    Debug.LogWarning(obj.name + " does not contain a Light component.");
            });

            //If we don't revert on stop we no longer need the container to be in an "on" state so we can call the stop method immediately.
            if (!revertOnStop)
                Stop();

            return deferred;
        }

        public override bool Stop()
        {
            if (!IsRunning)
                return false;

            if (revertOnStop)
            {
                for (int i = 0; i < originalTargets.Count; i++)
                {
                    // A Light removed while the action ran is skipped, and the other objects are
                    // still restored by index.
                    Light light = originalTargets[i].GetComponent<Light>();

                    if (light != null)
                        light.intensity = originalValues[i];
                }
            }

            return base.Stop();
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();

            results.AddRange(ValidateField("target"));
            results.AddRange(ValidateField("intensity"));

            if (target.type == CATargetType.None)
                results.Add(ValidationResult.Warning(this, "target", "No target is specified so nothing will happen."));

            return results;
        }
    }

    /// <summary>
    /// Modifies the spot angle of the target Light objects.
    /// </summary>
    [CATegory("Action/Lighting")]
    [CATDescription("Sets the spot angle of a Light object.",
        "target: The Light object you want to set the spot angle of.",
        "spotAngle: The new spot angle to set.",
        "revertOnStop: Should the previous spot angle be reset when the Action stops?")]
    public class SetLightSpotAngleAction : CATAction
    {
        [Tooltip("The Light object you want to set the spot angle of.")]
        public CATarget target;
        [Tooltip("The new spot angle to set.")]
        public FloatValue spotAngle;
        [Tooltip("Should the previous spot angle be reset when the Action stops?")]
        public bool revertOnStop;

        private List<float> originalSpotAngles;
        /// <summary>
        /// Parallel to originalSpotAngles; both are added together in Run.
        /// </summary>
        private List<Light> originalLights;

        public override bool IsContinuous { get { return revertOnStop; } }
        public override bool IsInstant { get { return !revertOnStop; } }

        public override Deferred Run(CATContext context)
        {
            //If we are about to set the container to busy then we must be in an inactive state so we should setup.
            if (IsRunning)
                return base.Run(context);

            Deferred deferred = base.Run(context);

            originalLights = new List<Light>();
            originalSpotAngles = new List<float>();

            target.WithTargets(context, (obj) =>
            {
                Light light = obj.GetComponent<Light>();

                if (light != null)
                {
                    originalLights.Add(light);
                    // Captured before the write so Stop can restore the earlier angle.
                    originalSpotAngles.Add(light.spotAngle);

                    light.spotAngle = spotAngle.GetValue(context);
                }
            });

            //If we don't revert on stop we no longer need the container to be in an "on" state so we can call the stop method immediately.
            if (!revertOnStop)
                Stop();

            return deferred;
        }

        public override bool Stop()
        {
            // Guards against reverting twice or reading lists from a run that never happened.
            if (!IsRunning)
                return false;

            if (revertOnStop)
            {
                for (int i = 0; i < originalLights.Count; i++)
                {
                    originalLights[i].spotAngle = originalSpotAngles[i];
                }
            }

            return base.Stop();
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();

            results.AddRange(ValidateField("target"));
            results.AddRange(ValidateField("spotAngle"));

            if (target.type == CATargetType.None)
                results.Add(ValidationResult.Warning(this, "target", "No target is specified so nothing will happen."));

            return results;
        }
    }

    /// <summary>
    /// Modifies the type of the target Light objects.
    /// </summary>
    [CATegory("Action/Lighting")]
    [CATDescription("Sets the Light type of a Light object.",
        "target: The Light object you want to set the Light type of.",
        "lightType: The new Light type to set.",
        "revertOnStop: Should the previous Light type be reset when the Action stops?")]
    public class SetLightTypeAction : CATAction
    {
        [Tooltip("Sets the Light type of a Light object.")]
        public CATarget target;
        [Tooltip("The new Light type to set.")]
        public LightType lightType;
        [Tooltip("Should the previous Light type be reset when the Action stops?")]
        public bool revertOnStop;

        private List<LightType> originalLightType;
        /// <summary>
        /// Parallel to originalLightType by index.
        /// </summary>
        private List<Light> originalLights;

        public override bool IsContinuous { get { return revertOnStop; } }
        public override bool IsInstant { get { return !revertOnStop; } }

        public override Deferred Run(CATContext context)
        {
            //If we are about to set the container to busy then we must be in an inactive state so we should setup.
            if (IsRunning)
                return base.Run(context);

            Deferred deferred = base.Run(context);

            originalLights = new List<Light>();
            originalLightType = new List<LightType>();

            target.WithTargets(context, (obj) =>
            {
                Light light = obj.GetComponent<Light>();

                if (light != null)
                {
                    originalLights.Add(light);
                    // The old type is stored before it is replaced so the revert can put it back.
                    originalLightType.Add(light.type);
                    light.type = lightType;
                }
            });

            //If we don't revert on stop we no longer need the container to be in an "on" state so we can call the stop method immediately.
            if (!revertOnStop)
                Stop();

            return deferred;
        }

        public override bool Stop()
        {
            if (!IsRunning)
                return false;

            if (revertOnStop)
            {
                for (int i = 0; i < originalLights.Count; i++)
                {
                    originalLights[i].type = originalLightType[i];
                }
            }

            return base.Stop();
        }

        /// <summary>
        /// lightType is a plain enum, not a value field, so only the target is validated.
        /// </summary>
        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();

            results.AddRange(ValidateField("target"));

            if (target.type == CATargetType.None)
                results.Add(ValidationResult.Warning(this, "target", "No target is specified so nothing will happen."));

            return results;
        }
    }

    /// <summary>
    /// Modifies the cookie of the target Light objects.
    /// </summary>
    [CATegory("Action/Lighting")]
    [CATDescription("Sets a Light Cookie onto the target(s).",
        "target: The Light object you want to set the Light Cookie of.",
        "cookie: The Light Cookie to set.",
        "revertOnStop: Should the previous Light Cookie be reset when the Action stops?")]
    public class SetLightCookieAction : CATAction
    {
        [Tooltip("The Light object you want to set the Light Cookie of.")]
        public CATarget target;
        [Tooltip("The Light Cookie to set.")]
        public TextureValue cookie;
        [Tooltip("Should the previous Light Cookie be reset when the Action stops?")]
        public bool revertOnStop;

        private List<Texture> originalCookies;
        private List<Light> originalLights;

        public override bool IsContinuous { get { return revertOnStop; } }
        public override bool IsInstant { get { return !revertOnStop; } }

        public override Deferred Run(CATContext context)
        {
            //If we are about to set the container to busy then we must be in an inactive state so we should setup.
            if (IsRunning)
                return base.Run(context);

            Deferred deferred = base.Run(context);

            originalLights = new List<Light>();
            // A null cookie is captured and restored like any other, so a light that had no cookie
            // goes back to none.
            originalCookies = new List<Texture>();

            target.WithTargets(context, (obj) =>
            {
                Light light = obj.GetComponent<Light>();

                if (light != null)
                {
                    originalLights.Add(light);
                    // Read before the new cookie is assigned.
                    originalCookies.Add(light.cookie);
                    light.cookie = cookie.GetValue(context);
                }
            });

            //If we don't revert on stop we no longer need the container to be in an "on" state so we can call the stop method immediately.
            if (!revertOnStop)
                Stop();

            return deferred;
        }

        public override bool Stop()
        {
            if (!IsRunning)
                return false;

            if (revertOnStop)
            {
                for (int i = 0; i < originalLights.Count; i++)
                {
                    originalLights[i].cookie = originalCookies[i];
                }
            }

            return base.Stop();
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();

            results.AddRange(ValidateField("target"));
            results.AddRange(ValidateField("cookie"));

            if (target.type == CATargetType.None)
                results.Add(ValidationResult.Warning(this, "target", "No target is specified so nothing will happen."));

            return results;
        }
    }

    /// <summary>
    /// Modifies the Flare of the target Light objects.
    /// </summary>
    [CATegory("Action/Lighting")]
    [CATDescription("Sets a Flare object onto a Light object.",
        "target: The Light object you want to set the Flare of.",
        "flare: The Flare to set.",
        "revertOnStop: Should the previous Flare be reset when the Action stops?")]
    public class SetLightFlareAction : CATAction
    {
        /// <summary>
        /// A plain Flare field rather than a value wrapper, so it is fixed in the inspector and not
        /// resolved from the context.
        /// </summary>
        [Tooltip("The Light object you want to set the Flare of.")]
        public CATarget target;
        [Tooltip("The Flare to set.")]
        public Flare flare;
        [Tooltip("Should the previous Flare be reset when the Action stops?")]
        public bool revertOnStop;

        private List<Flare> originalFlares;
        private List<Light> originalLights;

        public override bool IsContinuous { get { return revertOnStop; } }
        public override bool IsInstant { get { return !revertOnStop; } }

        public override Deferred Run(CATContext context)
        {
            //If we are about to set the container to busy then we must be in an inactive state so we should setup.
            if (IsRunning)
                return base.Run(context);

            Deferred deferred = base.Run(context);

            originalLights = new List<Light>();
            originalFlares = new List<Flare>();

            target.WithTargets(context, (obj) =>
            {
                Light light = obj.GetComponent<Light>();

                if (light != null)
                {
                    originalLights.Add(light);
                    // The earlier flare, null included, is stored so the revert restores it
                    // exactly.
                    originalFlares.Add(light.flare);
                    light.flare = flare;
                }
            });

            //If we don't revert on stop we no longer need the container to be in an "on" state so we can call the stop method immediately.
            if (!revertOnStop)
                Stop();

            return deferred;
        }

        public override bool Stop()
        {
            if (!IsRunning)
                return false;

            if (revertOnStop)
            {
                for (int i = 0; i < originalLights.Count; i++)
                {
                    originalLights[i].flare = originalFlares[i];
                }
            }

            return base.Stop();
        }

        /// <summary>
        /// flare is not validated, so an empty field clears the flare on each target.
        /// </summary>
        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();

            results.AddRange(ValidateField("target"));

            if (target.type == CATargetType.None)
                results.Add(ValidationResult.Warning(this, "target", "No target is specified so nothing will happen."));

            return results;
        }
    }
}
