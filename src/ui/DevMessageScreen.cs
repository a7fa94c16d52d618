using UnityEngine.UI;

namespace aldetor.ui
{
    /// <summary>
    /// Shows one message from the developers: a BroadcastMessageScreen with the message's text. Any
    /// tap or back press ends it through Config.EndedCallback; the owner pops the screen.
    /// </summary>
    public class DevMessageScreen : BroadcastMessageScreen
    {
        public new class Config : BroadcastMessageScreen.Config
        {
            public string Text;
        }

        public Text MessageText;

        public override void Init(object _data)
        {
            base.Init(_data);
            Config config = _data as Config;
            if (config != null)
            {
                MessageText.text = config.Text;
            }
        }
    }
}
