/*
 * Moves the material's main texture offset slowly around a unit circle, advancing each frame.
 */
using UnityEngine;

public class AnimateMaterial : MonoBehaviour
{
    public Material mat;
    private float timer;

    void Start()
    {

    }

    void Update()
    {
        timer += Time.deltaTime * 0.001f;
        mat.SetTextureOffset("_MainTex", new Vector2(Mathf.Sin(timer), Mathf.Cos(timer)));
    }
}
