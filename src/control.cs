using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;

public class control : MonoBehaviour
    {
        public Text scoreText;

        // Buttons
        public Button playButton;
        public Button pauseButton;

        // Game state flags
        private bool isPaused = false;

        // Private fields
        private int score = 0;

        void Start()
        {
            playButton.onClick.AddListener(Play);
            pauseButton.onClick.AddListener(Pause);
            // Called directly so the game starts running with Play disabled and Pause enabled.
            Play();
        }

        void Update()
        {
            // Score counts frames, not seconds, so at 60 fps it rises by 60 a second.
            if (!isPaused)
            {
                // Count up the score every frame
                score++;
            }
            // Written every frame, so the shown value stays frozen while paused.
            scoreText.text = score.ToString();
        }

        /// <summary>
        /// Reloading the active scene rebuilds this object, so score starts again from 0.
        /// </summary>
        public void ResetTheGame()
        {
            // Reset the game using the SceneManager
            SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
            print("Restarting");
        }

        private void Play()
        {
            // Start the game
            isPaused = false;

            // Enable/disable buttons
            playButton.interactable = false;
            pauseButton.interactable = true;
        }
        private void Pause()
        {
            // Pause the game
            isPaused = true;

            // Enable/disable buttons
            playButton.interactable = true;
            pauseButton.interactable = false;
        }
    }
