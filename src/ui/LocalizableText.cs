/*
 * A Unity Text that fills itself from a localized template and redraws when the language changes.
 * The template comes from PreDefinedLocaManager by PreDefinedId when isPreDefined is set, and from
 * LocalizedText otherwise. The SetText overloads replace the ##1## to ##4## markers with their
 * arguments and remember both the arguments and which overload ran. onLanguageChanged uses that
 * record to replay the same substitution against the new template. When a TextIteratorBehaviour
 * sits on the same object, text is handed to it instead of being written directly.
 */
using UnityEngine;

namespace aldetor.ui
{
    using System.Collections.Generic;
    using UnityEngine.UI;
    using config;

    public class LocalizableText : Text
    {
        /// <summary>
        /// Records which SetText overload ran last; none means the plain template is shown without
        /// substitutions.
        /// </summary>
        public enum CachedDataType
        {
            none,
            int1,
            int2,
            string1,
            string2,
            string3,
            string4
        }

        /// <summary>
        /// Arguments of the last SetText call, read back by index in onLanguageChanged; each
        /// overload clears the list before adding to it.
        /// </summary>
        private List<int> intCache = new List<int>();
        private List<string> stringCache = new List<string>();

        /// <summary>
        /// Determines if the loca data will be got from PreDefinedLocaManager
        /// </summary>
        public bool isPreDefined = false;
        /// <summary>
        /// Determines the key that is used for PreDefinedLocaManager key
        /// </summary>
        public string PreDefinedId;

        /// <summary>
        /// The text what it will be displayed in the game
        /// </summary>
        public LocalizableTextProperty LocalizedText;

        private TextIteratorBehaviour textIterator = null;

        private CachedDataType cachedData = CachedDataType.none;



        [ContextMenu("Convert to Unity Text")]
        public void ConvertToText()
        {
        }

        private string getLocalizedText()
        {
            if (isPreDefined == true)
            {
                return PreDefinedLocaManager.Instance.GetText(this.PreDefinedId);
            }
            else
            {
                return this.LocalizedText.LocalizedText;
            }
        }

        protected override void Awake()
        {
            base.Awake();

            textIterator = GetComponent<TextIteratorBehaviour>();

            // With an iterator present, the direct text is emptied and the iterator receives the
            // template.
            if (textIterator != null)
            {
                this.text = string.Empty;

                textIterator.SetText(getLocalizedText());
            }
            else
            {
                this.text = getLocalizedText();
            }

            // The handler is attached to a static event, so OnDestroy has to remove it, or the
            // event keeps calling a destroyed component.
            LanguageManager.LanguageChanged += onLanguageChanged;
        }

        private void OnDestroy()
        {
            LanguageManager.LanguageChanged -= onLanguageChanged;
        }

        private void onLanguageChanged()
        {
            if (cachedData == CachedDataType.none)
            {
                // Replaying a SetText overload stores the same cache values again, so the recorded
                // state does not change.
                setTextInternal(getLocalizedText());
            }
            else if (cachedData == CachedDataType.int1)
            {
                this.SetText(intCache[0]);
            }
            else if (cachedData == CachedDataType.int2)
            {
                this.SetText(intCache[0], intCache[1]);
            }
            else if (cachedData == CachedDataType.string1)
            {
                this.SetText(stringCache[0]);
            }
            else if (cachedData == CachedDataType.string2)
            {
                this.SetText(stringCache[0], stringCache[1]);
            }
            else if (cachedData == CachedDataType.string3)
            {
                this.SetText(stringCache[0], stringCache[1], stringCache[2]);
            }
            else if (cachedData == CachedDataType.string4)
            {
                this.SetText(stringCache[0], stringCache[1], stringCache[2], stringCache[3]);
            }
        }

        public void SetDefaultLocalizedText(string _text)
        {
        }

        /// <summary>
        /// All displayed text passes through here, so the iterator, when present, presents it
        /// instead of an immediate assignment.
        /// </summary>
        private void setTextInternal(string _text)
        {
            if (textIterator != null)
            {
                textIterator.SetText(_text);
            }
            else
            {
                this.text = _text;
            }
        }


        public void SetText(int _val)
        {
            cachedData = CachedDataType.int1;
            intCache.Clear();
            intCache.Add(_val);

            string text = getLocalizedText();

            // Every ##1## in the template is replaced; for example, the template "Wave ##1##" with
            // 7 gives "Wave 7".
            setTextInternal(text.Replace("##1##", _val.ToString()));
        }

        public void SetText(string _text)
        {
            cachedData = CachedDataType.string1;
            stringCache.Clear();
            stringCache.Add(_text);

            string text = getLocalizedText();

            setTextInternal(text.Replace("##1##", _text));
        }

        public void SetText(int _v1, int _v2)
        {
            cachedData = CachedDataType.int2;
            intCache.Clear();
            intCache.Add(_v1);
            intCache.Add(_v2);

            // Delegating to the two-string overload leaves cachedData at string2 with the two
            // values in stringCache, so a language change replays them as strings, while intCache
            // keeps the ints.
            SetText(_v1.ToString(), _v2.ToString());
        }

        public void SetText(string _text1, string _text2)
        {
            cachedData = CachedDataType.string2;
            stringCache.Clear();
            stringCache.Add(_text1);
            stringCache.Add(_text2);

            string text = getLocalizedText();

            // Replacements run in order, so an argument that itself contains a later marker is
            // substituted too; for example, a _text1 of "##2##" ends up as _text2.
            setTextInternal(text.Replace("##1##", _text1).Replace("##2##", _text2));
        }

        public void SetText(string _text1, string _text2, string _text3)
        {
            cachedData = CachedDataType.string3;
            stringCache.Clear();
            stringCache.Add(_text1);
            stringCache.Add(_text2);
            stringCache.Add(_text3);

            string text = getLocalizedText();

            setTextInternal(text.Replace("##1##", _text1).Replace("##2##", _text2).Replace("##3##", _text3));
        }

        public void SetText(string _text1, string _text2, string _text3, string _text4)
        {
            cachedData = CachedDataType.string4;
            stringCache.Clear();
            stringCache.Add(_text1);
            stringCache.Add(_text2);
            stringCache.Add(_text3);
            stringCache.Add(_text4);

            string text = getLocalizedText();

            setTextInternal(text.Replace("##1##", _text1).Replace("##2##", _text2).Replace("##3##", _text3).Replace("##4##", _text4));
        }
    }
}
