/*
 * Keeps one TransitionManager across scene loads. The first to run Start registers itself and
 * survives loads, later copies destroy themselves, and TransitionTo loads a scene by name.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class TransitionManager : MonoBehaviour
{
  
    static private TransitionManager _self;

    static public TransitionManager GetInstance()
    {
        return _self;
    }


    // Start is called before the first frame update
    void Start()
    {
        if (_self != null)
        {
            if (_self != this)
            {
                DestroyImmediate(gameObject);
                // Returning here stops a duplicate from replacing _self.
                return;
            }
        }

        _self = this;
        DontDestroyOnLoad(gameObject);

    }

    public void TransitionTo(string scene)
    {
        SceneManager.LoadScene(scene);
    }

}
