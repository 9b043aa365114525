/*
 * PlayGame sets conn from callPython and loads scene 0. While conn is true, Update logs and loads
 * scene 0 again each frame, and QuitGame exits the application.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class MainMenu : MonoBehaviour
{
    public bool conn;
    public void PlayGame()
    {
        conn = callPython();
        SceneManager.LoadScene(0);
    }

    public void Update()
    {
        if (conn)
        {
            Debug.Log("Python Connected");
            SceneManager.LoadScene(0);
        }
    }

    public void QuitGame()
    {
        Debug.Log("Quit!");
        Application.Quit();
    }

    public bool callPython()
    {
        return true;
    }

}
