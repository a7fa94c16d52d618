/*
 * Overlay with one button per supported language. Each click calls LanguageManager.SetLanguage
 * with the matching code and leaves the overlay open. A tap on the click catcher or the back
 * button closes the overlay through the Config's one-shot callback. The wiring is split over the
 * pooled lifecycle: Reset adds the back-button and click-catcher handlers, Show adds the seven
 * language handlers, and onObjectReleased removes all of them.
 */
using aldetor;
using aldetor.ui;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
  public class LanguageSelectionScreen : IScreen, IPoolingAware
  {
    public Button ClickCatcher;
    public TutorialAwareButton English;
    public TutorialAwareButton German;
    public TutorialAwareButton France;
    public TutorialAwareButton Italian;
    public TutorialAwareButton Spanish;
    public TutorialAwareButton Brazil;
    public TutorialAwareButton Russian;

    private Config config;

    /// <summary>
    /// RemoveAllListeners drops every click-catcher listener, not just this screen's. The language
    /// handlers are removed here because Show attached them, so a second Show without a release in
    /// between would subscribe them twice.
    /// </summary>
    public void onObjectReleased(GameObject _releasedObject)
    {
      Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
      ClickCatcher.onClick.RemoveAllListeners();
      English.Clicked -= onEnglish; 
      German.Clicked -= onGerman; 
      France.Clicked -= onFrance; 
      Italian.Clicked -= onItalian; 
      Spanish.Clicked -= onSpanish; 
      Brazil.Clicked -= onBrazil; 
      Russian.Clicked -= onRussian; 
    }

    public void Reset()
    {
      Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
      ClickCatcher.onClick.AddListener(onClickCatcher);
    }

    /// <summary>
    /// The null check and the clear before the call make closing idempotent: a second tap or back
    /// press after the first does nothing.
    /// </summary>
    private void onClickCatcher()
    {
      if (config != null && config.ClosedCallback != null)
      {
        System.Action closedCallback = config.ClosedCallback;
        config.ClosedCallback = null;
        closedCallback();
      }
    }

    private void onBackButton()
    {
      onClickCatcher();
    }

    public override void Init(object _data)
    {
      // Anything other than a Config leaves config null, and then neither the click catcher nor
      // the back button can close the overlay.
      config = _data as Config;
    }

    public override void Show(bool _firstTime)
    {
      English.Clicked += onEnglish; 
      German.Clicked += onGerman; 
      France.Clicked += onFrance; 
      Italian.Clicked += onItalian; 
      Spanish.Clicked += onSpanish; 
      Brazil.Clicked += onBrazil; 
      Russian.Clicked += onRussian;      
    }

    /// <summary>
    /// Choosing a language does not close the overlay; the player still has to dismiss it with the
    /// click catcher or the back button.
    /// </summary>
    private void onRussian(TutorialAwareButton _obj)
    {
      LanguageManager.SetLanguage(SupportedLanguages.RU);
    }

    private void onBrazil(TutorialAwareButton _obj)
    {
      LanguageManager.SetLanguage(SupportedLanguages.PT_BR);
    }

    private void onSpanish(TutorialAwareButton _obj)
    {
      LanguageManager.SetLanguage(SupportedLanguages.ES_ES);

    }

    private void onItalian(TutorialAwareButton _obj)
    {
      LanguageManager.SetLanguage(SupportedLanguages.IT);

    }

    private void onFrance(TutorialAwareButton _obj)
    {
      LanguageManager.SetLanguage(SupportedLanguages.FR);
    }

    private void onGerman(TutorialAwareButton _obj)
    {
      LanguageManager.SetLanguage(SupportedLanguages.DE);
    }

    private void onEnglish(TutorialAwareButton _obj)
    {
      LanguageManager.SetLanguage(SupportedLanguages.EN);
    }


    public override void FadeIn(System.Action _callback)
    {
      _callback();
    }

    public override void FadeOut(System.Action _callback)
    {
      _callback();
    }


    public override SerializableData Serialize()
    {
      return new SerializableData(1);
    }

    public override void Deserialize (SerializableData _data)
    {
    }

    public class Config
    {

      public System.Action ClosedCallback;

      public Config()
      {

      }
    }

  }

}
