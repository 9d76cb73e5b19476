/*
 * Pairs a spawned star object with its unprojected position.
 */
using UnityEngine;

namespace OS.ScreenSaver.Text {
    public class Star {
        public GameObject gameObject;
        public Transform transform;
        public Vector3 position;
    }
}
