using UnityEngine;
using UnityEngine.SceneManagement;

public class PlayPauseMenu : MonoBehaviour
{
    public GameObject pauseMenu;
    /// <summary>
    /// Static, so every instance shares one pause flag and it outlives scene loads.
    /// </summary>
    public static bool isPaused;

    public void Start()
    {
        pauseMenu.SetActive(false);
    }

    public void Update()
    {
        // Check for the Escape key (27) to toggle pause
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            UnityEngine.Debug.Log("Escape");
            if (isPaused)
            {
                ResumeGame();
            }
            else
            {
                PauseGame();
            }
        }
    }

    public void ResumeGame()
    {
        // Resume the game by setting the time scale back to normal

        pauseMenu.SetActive(false);
        Time.timeScale = 1f;
        isPaused = false;
        UnityEngine.Debug.Log("Resumed");
        // You can also perform other actions here when the game is resumed.
    }
    public void PauseGame()
    {
        pauseMenu.SetActive(true);
        // A time scale of 0 freezes physics and scaled time, but Update still runs, so Escape can
        // resume.
        Time.timeScale = 0f;
        isPaused = true;
        UnityEngine.Debug.Log("Paused");
        // You can also perform other actions here when the game is paused.
    }

    public void ExitGame()
    {
        UnityEngine.Debug.Log("Quit!");
        Application.Quit();
    }

    public void MainMenu()
    {
        // Both are reset before loading because Time.timeScale and the static flag carry into the
        // next scene.
        Time.timeScale = 1f;
        isPaused = false;
        SceneManager.LoadScene(0);
    }
}
