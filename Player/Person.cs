// A person at the screen, as lines of text: `tap <objectName> [N]` clicks the button of that name in the active screens
// (else anywhere active, as the HUD; the Nth of several), `back` presses the back key, `touch N` taps the play field N
// times (one tap a frame), `wait N` lets N frames pass, `show` prints the balances on the HUD (and the ship's shield while one is on), the pending local notifications and what
// the active screens show, `pause` sends the app to the background, `resume N` brings it back after N seconds away (real seconds:
// the game reads the wall clock), `log` prints the transaction log (the entries the server has not acknowledged yet),
// `type <text>` types the text on the open on-screen keyboard and closes it (done), `slide <objectName> <value>`
// drags a slider to the value, `link <userId> <name>` opens the app with that player's invite link, `ability N` presses
// the in-combat button of ability slot N, `ad ready` has an ad load, `ad watched` / `ad closed` watches the shown ad to
// the end / closes it early; `tap` on a toggle switches it.
using System;
using System.Collections.Generic;
using System.Threading;
using aldetor;
using aldetor.transaction;
using aldetor.ui;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static class Person
    {
        public static void Do(string line)
        {
            string[] words = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return;
            }
            switch (words[0])
            {
                case "tap":
                    tap(words.Length > 1 ? words[1] : "");
                    Engine.Frame();
                    break;
                case "back":
                    Input.PressKey(KeyCode.Escape);
                    Engine.Frame();
                    break;
                case "wait":
                    Engine.RunFrames(words.Length > 1 ? int.Parse(words[1]) : 1);
                    break;
                case "touch":
                    for (int i = words.Length > 1 ? int.Parse(words[1]) : 1; i > 0; i--)
                    {
                        Input.AddTouch(new Touch { position = new Vector2(Screen.width / 2, Screen.height / 2), phase = TouchPhase.Began });
                        Engine.Frame();
                    }
                    break;
                case "show":
                    show();
                    break;
                case "pause":
                    Console.WriteLine("> pause");
                    Engine.SetPaused(true);
                    Engine.Frame();
                    break;
                case "resume":
                    Thread.Sleep(words.Length > 1 ? int.Parse(words[1]) * 1000 : 0);
                    Console.WriteLine("> resume");
                    Engine.SetPaused(false);
                    Engine.Frame();
                    break;
                case "type":
                    string typed = words.Length > 1 ? words[1] : "";
                    Console.WriteLine(TouchScreenKeyboard.Type(typed) ? "> type " + typed : "> no keyboard open");
                    Engine.Frame();
                    break;
                case "slide":
                    slide(words.Length > 1 ? words[1] : "");
                    Engine.Frame();
                    break;
                case "link":
                    // The app opened with an invite link (Branch hands it to the game's session callback).
                    string[] link = (words.Length > 1 ? words[1] : "").Split(' ', 2);
                    Console.WriteLine("> link " + (words.Length > 1 ? words[1] : ""));
                    BranchUniversalObject invite = new BranchUniversalObject();
                    invite.metadata.Add("action", "invite");
                    invite.metadata.Add("user", link[0]);
                    invite.metadata.Add("name", link.Length > 1 ? link[1] : null);
                    Branch.StandInOpenLink(invite, null);
                    Engine.Frame();
                    break;
                case "ability":
                    // The in-combat button of the slot's ability (no such button class is in src): it uses the ability.
                    int slot = words.Length > 1 ? int.Parse(words[1]) : 0;
                    Console.WriteLine("> ability " + slot + ": " + (aldetor.config.AbilityManager.Instance.UseAbility(slot) ? "used" : "not ready"));
                    Engine.Frame();
                    break;
                case "ad":
                    // The ad network of the IronSource stand-in: an ad has loaded, or the person ends the ad on show.
                    string ad = words.Length > 1 ? words[1] : "";
                    if (ad == "ready")
                    {
                        Console.WriteLine("> ad ready");
                        IronSource.Agent.StandInSetAdAvailable(true);
                    }
                    else if (IronSource.Agent.StandInShowingPlacement == null)
                    {
                        Console.WriteLine("> no ad on show");
                    }
                    else
                    {
                        Console.WriteLine("> ad " + ad + " (" + IronSource.Agent.StandInShowingPlacement + ")");
                        IronSource.Agent.StandInFinishAd(ad == "watched");
                    }
                    Engine.Frame();
                    break;
                case "log":
                    foreach (TransactionV1 t in TransactionManager.Instance.ReadTransactions(0))
                    {
                        Console.WriteLine("> log " + t.DBVersion + " " + t.GetType().Name);
                    }
                    break;
                default:
                    Console.WriteLine("> unknown command: " + line + " (tap <objectName>, back, touch N, wait N, show, pause, resume N, log, type <text>, slide <objectName> <value>, link <userId> <name>, ability N, ad ready|watched|closed)");
                    break;
            }
        }

        // The screens on show: the idle reward screen (a scene object of its own), then the active children of every
        // ScreenController, layer by layer.
        private static List<GameObject> activeScreens()
        {
            List<GameObject> screens = new List<GameObject>();
            IdleRewardScreen idleReward = UnityEngine.Object.FindObjectOfType<IdleRewardScreen>();
            if (idleReward != null)
            {
                screens.Add(idleReward.gameObject);
            }
            foreach (ScreenController.ScreenType type in Enum.GetValues(typeof(ScreenController.ScreenType)))
            {
                ScreenController controller = ScreenController.GetByType(type);
                if (controller == null)
                {
                    continue;
                }
                foreach (IScreen screen in controller.GetComponentsInChildren<IScreen>())
                {
                    screens.Add(screen.gameObject);
                }
            }
            return screens;
        }

        // `tap <objectName> N` picks the Nth button of that name in the order that `show` lists them; without N, the last.
        private static void tap(string name)
        {
            string[] words = name.Split(' ');
            int n = words.Length > 1 ? int.Parse(words[1]) : 0;
            name = words[0];
            List<Button> found = new List<Button>();
            foreach (GameObject screen in activeScreens())
            {
                found.AddRange(Array.FindAll(screen.GetComponentsInChildren<Button>(), b => b.gameObject.name == name));
            }
            if (found.Count == 0)
            {
                found.AddRange(Array.FindAll(UnityEngine.Object.FindObjectsOfType<Button>(), b => b.gameObject.name == name));
            }
            if (found.Count == 0)
            {
                // A HUD button is often a "Button" child of the object that the HUD's field names.
                found.AddRange(Array.FindAll(UnityEngine.Object.FindObjectsOfType<Button>(), b => b.transform.parent != null && b.transform.parent.name == name));
            }
            if (found.Count == 0 && toggle(name) != null)
            {
                Console.WriteLine("> tap " + name);
                toggle(name).isOn = !toggle(name).isOn;
                return;
            }
            if (found.Count < Math.Max(n, 1))
            {
                Console.WriteLine("> no button " + name + (n > 0 ? " " + n : ""));
                return;
            }
            Button button = found[n > 0 ? n - 1 : found.Count - 1];
            if (!button.interactable)
            {
                // As Unity's event system: a disabled button takes no click.
                Console.WriteLine("> " + name + " is disabled");
                return;
            }
            Console.WriteLine("> tap " + name + (n > 0 ? " " + n : ""));
            try
            {
                button.onClick.Invoke();
            }
            catch (Exception e)
            {
                // As Unity's event system does: the click handler's exception is logged and the game goes on.
                Engine.Exceptions.Add(e);
                Debug.LogException(e);
            }
        }

        // The active toggle of that name in the screens on show.
        private static Toggle toggle(string name)
        {
            foreach (GameObject screen in activeScreens())
            {
                Toggle toggle = Array.Find(screen.GetComponentsInChildren<Toggle>(), t => t.gameObject.name == name);
                if (toggle != null)
                {
                    return toggle;
                }
            }
            return null;
        }

        private static void slide(string nameAndValue)
        {
            string[] words = nameAndValue.Split(' ');
            foreach (GameObject screen in activeScreens())
            {
                Slider slider = Array.Find(screen.GetComponentsInChildren<Slider>(), s => s.gameObject.name == words[0]);
                if (slider != null && words.Length > 1)
                {
                    Console.WriteLine("> slide " + nameAndValue);
                    slider.value = float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture);
                    return;
                }
            }
            Console.WriteLine("> no slider " + nameAndValue);
        }

        // Where the game stands: the lifecycle state, the sector, the kills, the credits and the game's time factor.
        public static string Status()
        {
            if (Lifecycle.Instance == null || !TransactionDBManager.Instance.IsReady)
            {
                return "";
            }
            return " (" + Lifecycle.Instance.State + ", sector " + TransactionDBManager.Instance.Statistics.progress.CurrentSector
                + ", enemies " + EnemyManager.Instance.GetAll().Count + ", kills " + TransactionDBManager.Instance.Statistics.kills.enemies
                + ", credits " + TransactionDBManager.Instance.Inventory.Currencies.Credits + ", time " + TimeManager.Instance.TimeFactor + ")";
        }

        private static void show()
        {
            Console.WriteLine(">" + Status());
            TopHud hud = UnityEngine.Object.FindObjectOfType<TopHud>();
            if (hud != null)
            {
                // The balances in the top bar of the HUD.
                foreach (CreditsUI balance in hud.GetComponentsInChildren<CreditsUI>())
                {
                    Console.WriteLine("> hud " + balance.Currency + ": " + balance.CreditsLabel.text);
                }
                PlayerShieldUI shield = hud.GetComponentInChildren<PlayerShieldUI>();
                if (shield.Container.activeSelf)
                {
                    Console.WriteLine("> hud Shield: " + shield.Bar.fillAmount.ToString("0.00"));
                }
            }
            aldetor.debug.FpsDisplay fps = UnityEngine.Object.FindObjectOfType<aldetor.debug.FpsDisplay>();
            if (fps != null)
            {
                Console.WriteLine("> hud FpsDisplay: " + fps.GetComponent<Text>().text);
            }
            // The local notifications the device would still show (scheduled since the last cancel).
            foreach (AndroidLocalNotifications.Notification n in AndroidLocalNotifications.Pending)
            {
                Console.WriteLine("> notification " + n.Id + " in " + n.Seconds + " s: " + n.Title + " / " + n.Text);
            }
            foreach (GameObject screen in activeScreens())
            {
                Console.WriteLine("> screen " + screen.name);
                foreach (Text text in screen.GetComponentsInChildren<Text>())
                {
                    Console.WriteLine(">   text " + text.gameObject.name + ": " + text.text);
                }
                foreach (Button button in screen.GetComponentsInChildren<Button>())
                {
                    Console.WriteLine(">   button " + button.gameObject.name);
                }
                foreach (Toggle toggle in screen.GetComponentsInChildren<Toggle>())
                {
                    Console.WriteLine(">   toggle " + toggle.gameObject.name + ": " + (toggle.isOn ? "on" : "off"));
                }
                foreach (Slider slider in screen.GetComponentsInChildren<Slider>())
                {
                    Console.WriteLine(">   slider " + slider.gameObject.name + ": " + slider.value);
                }
            }
        }
    }
}
