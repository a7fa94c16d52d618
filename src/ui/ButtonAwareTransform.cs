/*
 * Shows Active while the button on this object is interactable and Deactive while it is not,
 * re-applying both every frame. Either may be left null and is then skipped.
 */
using UnityEngine;
using UnityEngine.UI;


namespace aldetor.ui
{
	[RequireComponent(typeof(Button))]
	public class ButtonAwareTransform : MonoBehaviour
	{
		Button button;

		public Transform Active;
		public Transform Deactive;

		void Awake()
		{
			button = GetComponent<Button>();
		}
		// Use this for initialization
		void Start()
		{
			if( Active != null )
				Active.gameObject.SetActive( button.interactable );

			if( Deactive != null )
				Deactive.gameObject.SetActive( !button.interactable );
		}

		// Update is called once per frame
		void Update()
		{
			if( Active != null )
				Active.gameObject.SetActive( button.interactable );

			if( Deactive != null )
				Deactive.gameObject.SetActive( !button.interactable );
		}
	}
}
