using aldetor.config;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
	/// <summary>
	/// One boss of the Christmas event's mission chain. SetData fills in the boss, SetState shows
	/// whether it is beaten, the one to attack now, or still ahead. The visual fields are
	/// optional.
	/// </summary>
	public class ChristmasEventBossEntryUI : MonoBehaviour
	{
		public enum State
		{
			Completed,
			Current,
			Uncompleted
		}

		public Text Name;
		public Text XP;
		public Image XPIcon;
		public LocalizableText EntryNr;
		public Image BossImage;
		public GameObject ActiveMarker;
		public GameObject ActiveGroup;
		public GameObject DefeatedGroup;

		public void SetData( int _idx, EventBossEntry _entry, EventConfig _eventConfig )
		{
			if( XPIcon != null )
			{
				ItemConfig xpItemConfig = ItemManager.Instance.GetConfigByType( _eventConfig.XPItem );
				if( xpItemConfig )
				{
					XPIcon.sprite = xpItemConfig.Image;
				}
			}
			if( Name != null )
			{
				Name.text = _entry.Name.LocalizedText;
			}
			if( EntryNr != null )
			{
				// Index is zero-based; the shown entry number starts at 1.
				EntryNr.SetText( _idx + 1 );
			}
			if( XP != null )
			{
				XP.text = _entry.XP.ToString();
			}
			if( BossImage != null && _entry.BossImage != null && _entry.BossImage.IsAssigned )
			{
				// The boss image is loaded only when its entry is shown.
				AssetCache.Instance.EnsureSync( _entry.BossImage );
				BossImage.sprite = AssetCache.Instance.GetObject<Sprite>( _entry.BossImage );
			}
		}

		public void SetState( State _state )
		{
			if( ActiveMarker != null )
			{
				ActiveMarker.SetActive( _state == State.Current );
			}
			if( ActiveGroup != null )
			{
				ActiveGroup.SetActive( _state != State.Completed );
			}
			if( DefeatedGroup != null )
			{
				DefeatedGroup.SetActive( _state == State.Completed );
			}
		}
	}
}
