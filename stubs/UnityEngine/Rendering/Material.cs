// Stand-in for Unity's Material: holds its shader, float properties, keywords and texture offset as plain values.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        // Lists rather than a dictionary, so that Instantiate and the asset reader copy them.
        [SerializeField] private Shader m_Shader;
        [SerializeField] private List<string> m_FloatNames = new List<string>();
        [SerializeField] private List<float> m_FloatValues = new List<float>();
        [SerializeField] private List<string> m_ShaderKeywords = new List<string>();
        [SerializeField] private Vector2 m_MainTextureOffset;

        private Material()
        {
        }

        public Material(Shader shader)
        {
            m_Shader = shader;
        }

        // A copy of the source's shader, properties and keywords, under the source's name.
        public Material(Material source)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            name = source.name;
            m_Shader = source.m_Shader;
            m_FloatNames = new List<string>(source.m_FloatNames);
            m_FloatValues = new List<float>(source.m_FloatValues);
            m_ShaderKeywords = new List<string>(source.m_ShaderKeywords);
            m_MainTextureOffset = source.m_MainTextureOffset;
        }

        public Shader shader
        {
            get { return m_Shader; }
            set { m_Shader = value; }
        }

        /// <summary>
        /// This stub keeps the offset in its own field whatever the shader is, while Unity reads
        /// and writes the offset of the shader's main texture property and logs an error when the
        /// shader has no such property.
        /// </summary>
        public Vector2 mainTextureOffset
        {
            get { return m_MainTextureOffset; }
            set { m_MainTextureOffset = value; }
        }

        public void SetFloat(string name, float value)
        {
            int index = m_FloatNames.IndexOf(name);
            if (index < 0)
            {
                m_FloatNames.Add(name);
                m_FloatValues.Add(value);
            }
            else
            {
                m_FloatValues[index] = value;
            }
        }

        public void SetFloat(int nameID, float value)
        {
            SetFloat(propertyName(nameID), value);
        }

        // 0 for a property never set, as Unity answers for a property the shader lacks.
        public float GetFloat(string name)
        {
            int index = m_FloatNames.IndexOf(name);
            return index < 0 ? 0f : m_FloatValues[index];
        }

        public float GetFloat(int nameID)
        {
            return GetFloat(propertyName(nameID));
        }

        public void EnableKeyword(string keyword)
        {
            if (!m_ShaderKeywords.Contains(keyword))
            {
                m_ShaderKeywords.Add(keyword);
            }
        }

        public void DisableKeyword(string keyword)
        {
            m_ShaderKeywords.Remove(keyword);
        }

        public bool IsKeywordEnabled(string keyword)
        {
            return m_ShaderKeywords.Contains(keyword);
        }

        private static string propertyName(int nameID)
        {
            return Shader.PropertyName(nameID) ?? "#" + nameID;
        }
    }
}
