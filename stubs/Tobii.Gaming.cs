// Stand-in for the Tobii eye tracker (Tobii.Gaming), a device: the host says where the user looks.
// While they look, each frame gives a new sample at that point, stamped with the frame's time.
using UnityEngine;

namespace Tobii.Gaming
{
    public struct GazePoint
    {
        public Vector2 Screen;
        public float Timestamp;
        private bool _isRecent;

        public GazePoint(Vector2 screen, float timestamp)
        {
            Screen = screen;
            Timestamp = timestamp;
            _isRecent = true;
        }

        public bool IsRecent()
        {
            return _isRecent;
        }
    }

    public static class TobiiAPI
    {
        /// <summary>
        /// Where the user looks, in screen pixels; null while they look away.
        /// </summary>
        public static Vector2? UserGaze;

        public static GazePoint GetGazePoint()
        {
            return UserGaze == null ? new GazePoint() : new GazePoint(UserGaze.Value, Time.time);
        }
    }
}
