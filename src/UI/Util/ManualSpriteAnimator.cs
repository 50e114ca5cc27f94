/*
 * Cycles its sprites on the image once Play is called, advancing at most one frame per Update.
 */
using UnityEngine;
using UnityEngine.UI;

namespace VRMeeting.UI.Util
{
    /// <summary>
    /// Shows its sprites one after another on its image, a frame every interval, looping.
    /// </summary>
    public class ManualSpriteAnimator : MonoBehaviour
    {
        [SerializeField] private Image image;
        [SerializeField] private Sprite[] sprites = new Sprite[0];
        [SerializeField] private float frameInterval = 0.1f;

        private float timer;

        public bool IsPlaying { get; private set; }
        public int FrameIndex { get; private set; }

        public void Play()
        {
            IsPlaying = true;
            FrameIndex = 0;
            timer = 0;
            ShowFrame();
        }

        private void Update()
        {
            // Nothing advances before Play or when there are no sprites, which also keeps the
            // modulo below from dividing by zero.
            if (!IsPlaying || sprites.Length == 0)
            {
                return;
            }
            timer += Time.deltaTime;
            if (timer >= frameInterval)
            {
                // Subtracting keeps the overshoot: with a 0.1 interval and a timer of 0.13, 0.03
                // carries into the next frame.
                timer -= frameInterval;
                // Wraps to the start: with 4 sprites, index 3 becomes 0.
                FrameIndex = (FrameIndex + 1) % sprites.Length;
                ShowFrame();
            }
        }

        private void ShowFrame()
        {
            if (image != null && sprites.Length > 0)
            {
                image.sprite = sprites[FrameIndex];
            }
        }
    }
}
