/*
 * Static helpers that turn game analytics calls into events for two sinks. The first is typed
 * event objects passed to TrackingManager.Instance.TrackEvent under a short key. The second is
 * named events with parameter dictionaries and sometimes a numeric value, passed to
 * FacebookManager.Instance. Some methods feed both sinks, some feed only one, and some give each
 * sink a different subset of their arguments. Methods that send GameContext.Instance.PointInLife
 * return without sending anything when HasPointInLifetime is false. No state is kept between
 * calls; each call builds its event objects and dictionaries fresh.
 */
using UnityEngine;
using aldetor.ui;
using System.Collections.Generic;

namespace aldetor.tracking
{
    public class TrackingUtility
    {
        /// <summary>
        /// Sends every argument to TrackingManager as an "adView" event. Only when the popup was
        /// not dismissed does it also report context and success to FacebookManager; _available and
        /// _gemsPayed reach only the first sink.
        /// </summary>
        public static void TrackAdvertismentPopup(string _context, bool _dismissed, bool _available, bool _successful, bool _gemsPayed)
        {
            AdViewEvent ad = new AdViewEvent();
            ad.context = _context;
            ad.dismissed = _dismissed;
            ad.available = _available;
            ad.successful = _successful;
            ad.gemsPayed = _gemsPayed;
            TrackingManager.Instance.TrackEvent<AdViewEvent>("adView", ad);

            if(!_dismissed)
                FacebookManager.Instance.TrackAdView(_context, _successful);
        }

        /// <summary>
        /// Goes only to FacebookManager, with a one-entry context dictionary and an event name used
        /// as written, not passed through getEventName.
        /// </summary>
        public static void TrackAdView(string _context)
        {
            var data = new Dictionary<string, object>()
           {
                {"context", _context}
           };

            FacebookManager.Instance.TrackEvent("adView_ironSrc", data);
        }


        /// <summary>
        /// Both sinks get the same three values: a typed event under "premiumAscension" and a
        /// dictionary under the same name.
        /// </summary>
        public static void TrackPremiumAscension(int _sector, int _dimension, string _type)
        {
            PremiumAscensionEvent ascension = new PremiumAscensionEvent();
            ascension.dimension = _dimension;
            ascension.sector = _sector;
            ascension.type = _type;
            TrackingManager.Instance.TrackEvent<PremiumAscensionEvent>("premiumAscension", ascension);

            var data = new Dictionary<string, object>()
            {
                {"sector", _sector},
                {"dimension", _dimension},
                {"type", _type}
            };
            FacebookManager.Instance.TrackEvent("premiumAscension", data);
        }

        public static void TrackCurrencyGiven(string _context, string _currency, float _amount)
        {
            CurrencyGivenEvent ev = new CurrencyGivenEvent();
            ev.context = _context;
            ev.currency = _currency;
            ev.amount = _amount;
            TrackingManager.Instance.TrackEvent<CurrencyGivenEvent>("cur_given", ev);

            FacebookManager.Instance.TrackCurrencyGiven(_context, _currency, _amount);
        }

        /// <summary>
        /// Same pattern as TrackCurrencyGiven with the item added; both sinks receive all four
        /// values.
        /// </summary>
        public static void TrackCurrencySpent(string _context, string _item, string _currency, float _amount)
        {
            CurrencySpentEvent ev = new CurrencySpentEvent();
            ev.context = _context;
            ev.item = _item;
            ev.currency = _currency;
            ev.amount = _amount;
            TrackingManager.Instance.TrackEvent<CurrencySpentEvent>("cur_spent", ev);

            FacebookManager.Instance.TrackCurrencySpent(_context, _item, _currency, _amount);
        }

        /// <summary>
        /// The order id goes only to TrackingManager; FacebookManager.TrackPurchase takes amount
        /// first, then currency, product id and the sandbox flag.
        /// </summary>
        public static void TrackPurchase(string _pid, bool _isSandbox, string _currency, float _amount, string _orderId)
        {
            PurchaseEvent ev = new PurchaseEvent();
            ev.pid = _pid;
            ev.sandbox = _isSandbox;
            ev.currency = _currency;
            ev.amount = _amount;
            ev.orderId = _orderId;
            TrackingManager.Instance.TrackEvent<PurchaseEvent>("purchase", ev);

            FacebookManager.Instance.TrackPurchase(_amount, _currency, _pid, _isSandbox);
        }

        /// <summary>
        /// Generic pass-through to FacebookManager; a null _params and a zero _value are forwarded
        /// as they are.
        /// </summary>
        public static void TrackEvent(string _name, Dictionary<string, object> _params = null, float _value = 0f)
        {
            FacebookManager.Instance.TrackEvent(getEventName(_name), _params, _value);
        }

        /// <summary>
        /// Sector and dimension are read from GameProgressManager at call time, with dimension
        /// taken from Ascensions; the item list reaches only TrackingManager.
        /// </summary>
        public static void TrackShop(string _context, bool _wasPurchase, bool _wasPremium, List<string> _items)
        {
            ShopEvent ev = new ShopEvent();
            ev.sector = GameProgressManager.Instance.CurrentSector;
            ev.dimension = GameProgressManager.Instance.Ascensions;
            ev.context = _context;
            ev.purchased = _wasPurchase;
            ev.premium = _wasPremium;
            ev.items = _items;
            TrackingManager.Instance.TrackEvent<ShopEvent>("shop", ev);

            Dictionary<string, object> shopData = new Dictionary<string, object>
            {
                {"purchased", _wasPurchase},
                {"premium", _wasPremium},
            };
            // The event name is built from the context, so context "daily" gives "Shop_daily_v2";
            // only the two flags go along as parameters.
            FacebookManager.Instance.TrackEvent(getEventName("Shop_" + _context + "_v2"), shopData);

        }

        /// <summary>
        /// Sends an empty InstallEvent to TrackingManager only; FacebookManager gets no install
        /// event from here.
        /// </summary>
        public static void TrackInstall()
        {
            InstallEvent ev = new InstallEvent();
            TrackingManager.Instance.TrackEvent<InstallEvent>("install", ev);
        }

        public static void TrackRating(RatingPopupScreen.RatingResult _result, int _count)
        {
            RatingEvent rating = new RatingEvent();
            // The result is stored by its enum member name through ToString, while FacebookManager
            // receives the enum value itself.
            rating.rating = _result.ToString();
            rating.count = _count;
            TrackingManager.Instance.TrackEvent<RatingEvent>("rating", rating);

            FacebookManager.Instance.TrackRating(_result, _count);
        }

        public static void TrackBetaUpgrade(bool _succeed)
        {
            BetaUpgradeEvent ev = new BetaUpgradeEvent();
            ev.succeed = _succeed;
            TrackingManager.Instance.TrackEvent<BetaUpgradeEvent>("betaUpgrade", ev);

            FacebookManager.Instance.TrackBetaUpgrade(_succeed);
        }

        public static void TrackDailyReward(int _day, string _type, double _amount)
        {
            DailyRaffleEvent ev = new DailyRaffleEvent();
            ev.day = _day;
            ev.type = _type;
            ev.amount = _amount;
            TrackingManager.Instance.TrackEvent<DailyRaffleEvent>("dailyRaffle", ev);

            // Only the day number reaches FacebookManager; type and amount stay with the
            // TrackingManager event.
            FacebookManager.Instance.TrackDailyRaffle(_day);
        }

        /// <summary>
        /// Returns its argument unchanged, so names reach FacebookManager exactly as the callers
        /// built them.
        /// </summary>
        private static string getEventName(string _name)
        {
            return _name;
        }

        public static void TrackAscension(int _ascention, int _sector, int _sumUpgrades, int _sumDMUpgrades)
        {
            // Returns before any of the four events below is sent when
            // GameContext.Instance.HasPointInLifetime is false.
            if (!GameContext.Instance.HasPointInLifetime)
                return;

            // The local function builds a new dictionary on each call, so each of the four events
            // gets its own instance.
            Dictionary<string, object> getParameter()
            {
                return new Dictionary<string, object>
                {
                    {"dimension", _ascention}
                };
            }

            // The four events share the dimension parameter, but each carries a different value:
            // pil, _sector, _sumUpgrades and _sumDMUpgrades.
            int pil = GameContext.Instance.PointInLife;
            FacebookManager.Instance.TrackEvent(getEventName("Ascension_v2_pil"), getParameter(), pil);
            FacebookManager.Instance.TrackEvent(getEventName("Ascension_v2_sector"), getParameter(), _sector);
            FacebookManager.Instance.TrackEvent(getEventName("Ascension_v2_weapons"), getParameter(), _sumUpgrades);
            FacebookManager.Instance.TrackEvent(getEventName("Ascension_v2_dm"), getParameter(), _sumDMUpgrades);
        }

        public static void TrackHighestSector(int _sector)
		{
            // Uses the same HasPointInLifetime guard as TrackAscension; the single event carries
            // the sector as a parameter and pil as its value.
            if (!GameContext.Instance.HasPointInLifetime)
                return;
            
            int pil = GameContext.Instance.PointInLife;

            Dictionary<string, object> getParameter()
            {
                return new Dictionary<string, object>
                {
                    {"sector", _sector}
                };
            }
            FacebookManager.Instance.TrackEvent(getEventName("HighestSector_v2_pil"), getParameter(), pil);
        }

        public static void TrackPromoPurchase(string _name)
        {
            // Sends nothing when HasPointInLifetime is false; otherwise the promo name goes as
            // promo_id with pil as the value.
            if (!GameContext.Instance.HasPointInLifetime)
                return;

            Dictionary<string, object> getParameter()
            {
                return new Dictionary<string, object>
                {
                    {"promo_id", _name}
                };
            }

            int pil = GameContext.Instance.PointInLife;
            FacebookManager.Instance.TrackEvent(getEventName("PromoPurchase_v2_pil"), getParameter(), pil);
        }

        public static void TrackCrystalsGiven(string _context, double _amount)
        {
            Dictionary<string, object> getParameter()
            {
                return new Dictionary<string, object>
                {
                    {"context", _context}
                };
            }
            // The double amount is narrowed to float, which rounds large values: 123456789.0 is
            // sent as 123456792.
            FacebookManager.Instance.TrackEvent(getEventName("CrystalsGiven_v3"), getParameter(), (float)_amount);
        }

        public static void TrackCrystalsSpent(string _context, double _amount)
        {
            Dictionary<string, object> getParameter()
            {
                return new Dictionary<string, object>
                {
                    {"context", _context}
                };
            }
            FacebookManager.Instance.TrackEvent(getEventName("CrystalsSpent_v3"), getParameter(), (float)_amount);
        }

        /// <summary>
        /// Only Friend_Token has a tracking name, "FriendToken"; every other item type maps to
        /// null.
        /// </summary>
        private static string getItemTrackingName(WalletManager.ConsumableItemType _type){
            switch(_type){
                case WalletManager.ConsumableItemType.Friend_Token: 
                    return "FriendToken"; 
                default:
                    return null;
            }
        }

        public static void TrackItemGiven(string _context, WalletManager.ConsumableItemType _item, double _amount)
		{
			string item = getItemTrackingName(_item);
			// A null name means the item type is not tracked and nothing is sent; for Friend_Token
			// the event is "FriendTokenGiven_v3".
			if (item != null)
			{
				Dictionary<string, object> getParameter()
				{
					return new Dictionary<string, object>
					{
						{"context", _context}
					};
				}

				FacebookManager.Instance.TrackEvent(getEventName(item + "Given_v3"), getParameter(), (float)_amount);
			}
        }
        public static void TrackItemSpent(string _context, WalletManager.ConsumableItemType _item, double _amount)
        {
			string item = getItemTrackingName(_item);
            // Mirrors TrackItemGiven with the "Spent_v3" suffix, so Friend_Token produces
            // "FriendTokenSpent_v3".
            if (item != null)
            {
                Dictionary<string, object> getParameter()
				{
                    return new Dictionary<string, object>
                    {
							{"context", _context}
                    };
                }

                FacebookManager.Instance.TrackEvent(getEventName(item + "Spent_v3"), getParameter(), (float)_amount);
            }
        }

        public static void TrackEliteBossActivity(string _eventName, bool _success, int _idx)
        {
            Dictionary<string, object> getParameter()
            {
                return new Dictionary<string, object>
                {
                    {"event", _eventName },
                    {"success", _success },
                    {"idx", _idx },
                };
            }

            // The value is fixed at 1 for every activity; the event name, success flag and index
            // travel as parameters.
            FacebookManager.Instance.TrackEvent(getEventName("EliteBoss_Activity"), getParameter(), 1);
        }

        public static void TrackFlyingChest(string _context, bool _watched)
        {
            Dictionary<string, object> getParameter()
            {
                return new Dictionary<string, object>
                {
                    {"context", _context}
                };
            }
            // The watched flag only picks the event name; both branches send the same context
            // parameter and pass no value.
            if (_watched)
            {
                FacebookManager.Instance.TrackEvent(getEventName("FlyingChest_watched_v2"), getParameter());
            }
            else {
                FacebookManager.Instance.TrackEvent(getEventName("FlyingChest_closed_v2"), getParameter());
            }
        }

        public static void TrackCompletedSector(int _sector)
        {
            Dictionary<string, object> getParameter()
            {
                return new Dictionary<string, object>
                {
                    {"sector", _sector}
                };
            }

            // Sent on every call with no HasPointInLifetime guard, and the name is not passed
            // through getEventName.
            FacebookManager.Instance.TrackEvent("SectorCompleted", getParameter());
        }
    }
}
