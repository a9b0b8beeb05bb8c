/*
 * Animates a canvas group's alpha at FadeSpeed per second: FadeIn drives it toward 0, FadeOut
 * toward 1, and Update calls the stored callback once on arrival.
 */
using UnityEngine;
using UnityEngine.Events;

public class FadePanel : MonoBehaviour
{
    public CanvasGroup canvasGroup;
    public float FadeSpeed = 1;

    /// <summary>
    /// Shared by both fades, so reversing mid-fade continues from the current alpha.
    /// </summary>
    private float timer = 1;
    private bool fadeIn, fadeOut;

    UnityAction callbackAction;

    void Update()
    {
        if (fadeIn)
        {
            timer -= Time.deltaTime * FadeSpeed;
            if (timer <= 0)
            {
                timer = 0;
                fadeIn = false;
                if (callbackAction != null) callbackAction();
            }
            canvasGroup.alpha = timer;
        }
        if (fadeOut)
        {
            timer += Time.deltaTime * FadeSpeed;
            if (timer >= 1)
            {
                timer = 1;
                fadeOut = false;
                if (callbackAction != null) callbackAction();
            }
            canvasGroup.alpha = timer;
        }
    }

    /// <summary>
    /// Replaces any pending callback, so the previous one is then never called.
    /// </summary>
    public void FadeIn(UnityAction act)
    {
        callbackAction = act;
        fadeIn = true;
        fadeOut = false;
    }

    public void FadeOut(UnityAction act)
    {
        callbackAction = act;
        fadeOut = true;
        fadeIn = false;
    }
}
