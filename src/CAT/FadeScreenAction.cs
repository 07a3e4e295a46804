/*
 * Fades either a shared full-screen overlay or a chosen Canvas Group by driving the group's alpha
 * from a coroutine. With no target, Run finds or builds a screen-space canvas holding a stretched
 * raw image, keeps it across scene loads and marks it for removal after a fade in. With a target,
 * Run takes the first target instead. Run then stores the duration and the group in fields that
 * FadeCanvasGroup reads each frame, and the coroutine calls Stop when the alpha reaches its end.
 * Run and Stop both name the coroutine by string, so both strings must match the method name.
 */
using EldeVia.CAT.Values;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.UI;
using UnityEngine;

namespace EldeVia.CAT
{
    [CATegory("Action/UI")]
    [CATDescription(
        "Fades the screen either in or out to a specified color or Texture.",

        "canvasGroup: The GameObject containing the Canvas Group to fade. Leave at none to fade the entire screen.",
        "fadeType: Whether to fade in or out.",
        "fadeColor: The color to fade to.",
        "fadeTexture: The texture to fade to.",
        "fadeDuration: How long the fade should take in seconds.",
        "curve: The rate of the fade over the duration.",
        "sortingLayer: What sorting layer to have the fade happen on.")]
    public class FadeScreenAction : CATAction
    {
        [Tooltip("The GameObject containing the Canvas Group to fade. Leave at none to fade the entire screen.")]
        public CATarget canvasGroup = new CATarget(CATargetType.None);

        [Tooltip("Whether to fade in or out.")]
        public FadeType fadeType;

        [Tooltip("The color to fade to.")]
        public ColorValue fadeColor = new ColorValue(Color.black);

        [Tooltip("The texture to fade to.")]
        public TextureValue fadeTexture;

        [Tooltip("How long the fade should take in seconds.")]
        public FloatValue fadeDuration;

        [Tooltip("The rate of the fade over the duration.")]
        public AnimationCurve curve;

        [Tooltip("What sorting layer to have the fade happen on.")]
        public IntegerValue sortingLayer = new IntegerValue(999);

        /// <summary>
        /// Absolute duration, read once per run, so a value of -2 fades over 2 seconds.
        /// </summary>
        private float _fadeDuration;
        private CanvasGroup _canvasGroup;

        private const string CANVASNAME = "FADECANVAS";
        private const string IMAGENAME = "FADEIMAGE";
        /// <summary>
        /// Set when the shared overlay is used, so that overlay is destroyed once a fade in
        /// finishes.
        /// </summary>
        private bool destroyOnFadeIn;

        public override Deferred Run(CATContext context)
        {
            // A second Run while the fade is going only passes through to the base and starts no
            // new coroutine.
            if (IsRunning)
            {
                return base.Run(context);
            }
            Deferred deferred = base.Run(context);
            _fadeDuration = Mathf.Abs(fadeDuration.GetValue(context));

            // GameObject.Find returns only active objects; an existing overlay is reused, and its
            // image is taken from its child by name.
            GameObject fadeCanvas = GameObject.Find(CANVASNAME);
            GameObject fadeImage = null;

            if (canvasGroup.type == CATargetType.None)
            {
                if (fadeCanvas != null)
                {
                    fadeImage = fadeCanvas.transform.Find(IMAGENAME).gameObject;
                }

                if (fadeCanvas == null)
                {
                    // A new overlay gets its sorting order from sortingLayer, while a reused one
                    // keeps the order it was built with.
                    fadeCanvas = new GameObject(CANVASNAME, typeof(Canvas), typeof(CanvasScaler), typeof(CanvasGroup));
                    fadeImage = new GameObject(IMAGENAME, typeof(RawImage));

                    fadeImage.transform.SetParent(fadeCanvas.transform);
                    Canvas canvas = fadeCanvas.GetComponent<Canvas>();
                    canvas.renderMode = RenderMode.ScreenSpaceOverlay;
                    canvas.sortingOrder = sortingLayer.GetValue(context);

                    RectTransform imageTransform = fadeImage.GetComponent<RectTransform>();
                    // Anchors from zero to one tie the image's corners to the canvas corners so it
                    // spans the screen.
                    imageTransform.anchorMax = Vector2.one;
                    imageTransform.anchorMin = Vector2.zero;
                    imageTransform.anchoredPosition = Vector2.zero;
                }

                // The overlay survives scene loads and is removed only by the Destroy at the end
                // of a fade in.
                DontDestroyOnLoad(fadeCanvas);
                destroyOnFadeIn = true;
            }
            else
            {
                fadeCanvas = canvasGroup.First(context);

                if (fadeCanvas == null)
                {
                    Debug.LogWarning("Could not find window to fade.");
                    // With no window found, the action stops without starting a coroutine.
                    Stop();
                    return deferred;
                }
            }

            _canvasGroup = fadeCanvas.GetComponent<CanvasGroup>();

            // Color and texture are applied only to the overlay's image, and a targeted Canvas
            // Group is faded as it is.
            if (fadeImage != null)
            {
                RawImage rawImage = fadeImage.GetComponent<RawImage>();
                rawImage.color = fadeColor.GetValue(context);
                rawImage.texture = fadeTexture.GetValue(context);
            }

            StartCoroutine("FadeCanvasGroup");
            return deferred;
        }

        public override bool Stop()
        {
            if (!IsRunning)
            {
                return false;
            }
            // Stopping by name halts the coroutine before the base stop, so an outside Stop leaves
            // the alpha wherever it was.
            StopCoroutine("FadeCanvasGroup");
            return base.Stop();
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();
            results.AddRange(ValidateField("canvasGroup"));
            results.AddRange(ValidateField("fadeColor"));
            results.AddRange(ValidateField("fadeTexture"));
            results.AddRange(ValidateField("fadeDuration"));
            results.AddRange(ValidateField("sortingLayer"));
            return results;
        }

        private IEnumerator FadeCanvasGroup()
        {
            // The enum's integer value becomes the starting alpha.
            _canvasGroup.alpha = (int)fadeType;
            if (_fadeDuration == 0)
            {
                // With zero duration the alpha jumps straight to the other end: 1 becomes 0 and 0
                // becomes 1.
                _canvasGroup.alpha = Mathf.Abs(_canvasGroup.alpha - 1);
            }
            else
            {
                float curvePos = 0;

                while (curvePos < 1.0f)
                {
                    // Progress is elapsed time over duration. For a 2 second fade at 60 frames a
                    // second, each step adds about 0.0083, so the fade ends after about 120
                    // frames, and the last step may pass 1.
                    curvePos += Time.deltaTime / _fadeDuration;

                    if (fadeType == FadeType.In)
                    {
                        // A fade in reads the curve backwards, so a curve rising from 0 to 1 takes
                        // the alpha from 1 down to 0.
                        _canvasGroup.alpha = curve.Evaluate(1.0f - curvePos);
                    }
                    else
                    {
                        _canvasGroup.alpha = curve.Evaluate(curvePos);
                    }

                    // One alpha step per frame, taken after rendering.
                    yield return new WaitForEndOfFrame();
                }
            }

            // Destroying the overlay here removes it once a fade in has left it fully clear.
            if (fadeType == FadeType.In && destroyOnFadeIn)
            {
                Destroy(_canvasGroup.gameObject);
            }
            
            // The coroutine ends the action itself once the fade completes.
            Stop();
        }
    }
}
