/*
 * Singleton-style frame-rate text component that destroys its own GameObject as soon as Awake
 * runs, so it does not stay in a loaded scene.
 */
using UnityEngine;

public class FPSUI : MonoBehaviour {

    private static FPSUI instance = null;
    public static FPSUI Instance {
        get {
            return instance;
        }
    }

    public UnityEngine.UI.Text Textfield;

    private int frameCount = 0;
    private float elapsedTime = 0;

    private bool active = false;

    private void Awake() {
        Destroy( gameObject );
    }

    public void Activate() {
    }

    public void Deactivate() {
    }

    private void Update() {
    }
}
