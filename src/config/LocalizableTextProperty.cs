/*
 * Serializable text field that stores one string per language and a random GUID id tied to the
 * owning asset's GUID. EnsureId keeps the id while the owner GUID is unchanged and issues a new
 * one when the GUID differs or the id is empty, while RegenerateId always issues one. Texts is
 * indexed by the integer value of SupportedLanguages and grows on demand in AddText. LocalizedText
 * reads the current language and falls back to EN.
 */
using System;
using UnityEngine;

namespace aldetor.config
{
    [Serializable]
    public class LocalizableTextProperty
    {
        [SerializeField] private string id;
        [SerializeField] private string assetGuid;

        public bool DontExport;

        public string[] Texts;

        public int DataVersion;

        public string GetId()
        {
            return id;
        }

        public bool EnsureId( string _guid )
        {
            // Returns true only when a new id was generated, so the caller can tell whether the
            // data changed.
            var result = false;
            // When the stored owner GUID differs from _guid, the old id is dropped, so this
            // property never keeps an id issued under another owner.
            if ( assetGuid != _guid )
            {
                assetGuid = _guid;
                id = null;
            }

            if ( string.IsNullOrEmpty( id ) )
            {
                var guid = Guid.NewGuid();
                id = guid.ToString();

                result = true;
            }

            return result;
        }

        public bool RegenerateId( string _guid )
        {
            assetGuid = _guid;

            var guid = Guid.NewGuid();
            id = guid.ToString();

            return true;
        }

        #region String Data

        public void AddText( SupportedLanguages _language, string _text )
        {
            // The enum's integer value is the array slot, so languages between the old length and
            // this one get empty-string slots.
            var index = (int) _language;
            if ( Texts == null )
            {
                // A null array is created at exactly index + 1, which makes the resize below
                // unnecessary.
                Texts = new string[index + 1];
            }

            // Example: with Texts of length 2 and index 4, a new array of 5 copies slots 0 and 1,
            // fills 2 and 3 with empty strings, then slot 4 is set below.
            if ( Texts.Length <= index )
            {
                var tmp = new string[index + 1];
                for ( var i = 0; i <= index; i++ )
                {
                    if ( i < Texts.Length )
                    {
                        tmp[i] = Texts[i];
                    }
                    else
                    {
                        tmp[i] = string.Empty;
                    }
                }

                Texts = tmp;
            }

            Texts[index] = _text;
        }

        public string GetText( SupportedLanguages _language )
        {
            var index = (int) _language;
            // A null array or a language beyond its end reads as empty instead of throwing.
            if ( Texts != null && index < Texts.Length )
            {
                return Texts[index];
            }

            return string.Empty;
        }

        public string LocalizedText
        {
            get
            {
                var language = LanguageManager.Language;
                var text = GetText( language );

                // An empty entry for a language other than EN falls back to EN; EN itself returns
                // what it has, which may be empty.
                if ( string.IsNullOrEmpty( text ) && language != SupportedLanguages.EN )
                {
                    return GetText( SupportedLanguages.EN );
                }

                return text;
            }
        }

        #endregion
    }
}
