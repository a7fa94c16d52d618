using UnityEngine;

namespace aldetor.ui
{
  /// <summary>
  /// Button that opens an overlay on the screen it sits under and closes that overlay through the
  /// same controller.
  /// </summary>
  public class ScreenButton : MonoBehaviour, IPoolingAware
  {
    [Header("Tracking")]
    public bool TrackEvents;
    public string TrackingName;

    [Header("UI")]
    public TutorialAwareButton Button;
    public IScreen Overlay;

    /// <summary>
    /// The flag keeps Start and a pool Reset from adding the click handler twice.
    /// </summary>
    private bool eventsRegistered;
    #region MonoBehaviour API

    private void Start()
    {
      Reset();
    }

    private void OnDestroy()
    {
      onObjectReleased(null);
    }
    #endregion

    #region IPoolingAware

    public void onObjectReleased(GameObject _releasedObject)
    {
      Button.Clicked -= onButton;
      eventsRegistered = false;
    }
    public void Reset()
    {
      if (!eventsRegistered)
      {
        Button.Clicked += onButton;
        eventsRegistered = true;
      }
    }
    #endregion

    private void onButton(TutorialAwareButton _tutorialAwareButton)
    {
      IScreen parentScreen = gameObject.GetComponentInParent<IScreen>();

      // If no parent screen is found the click does nothing and no event is tracked.
      if (parentScreen != null)
      {
        if (TrackEvents)
        {
          tracking.TrackingUtility.TrackEvent("clicked_" + TrackingName);
        }
        // close callback
        TeamScreen.Config config = new TeamScreen.Config();
        config.CloseCallback = delegate
        {
          parentScreen.ScreenController.PopOverlay();
        };

        parentScreen.ScreenController.PushOverlay(Overlay, config);
      }
    }
  }
}
