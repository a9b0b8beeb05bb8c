/*
 * Public parameterless methods either load the Game, Credits or Title scene through the shared
 * TransitionManager or quit the application.
 */
using UnityEngine;
using UnityEngine.UI;


public class TitleInteraction : MonoBehaviour
{

    public void StartGame()
    {
        // GetInstance returns null until some TransitionManager's Start has run.
        TransitionManager.GetInstance().TransitionTo("Game");
    }

    public void QuitGame()
    {
        Application.Quit();
    }

    public void Credits()
    {
        TransitionManager.GetInstance().TransitionTo("Credits");
    }

    public void BackToTitle()
    {
        TransitionManager.GetInstance().TransitionTo("Title");
    }

}
