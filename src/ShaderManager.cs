/*
 * Keeps two copies of each enemy-ship material, one with the normal ship shader and one with the
 * alpha shader, so a renderer can swap between them at runtime. GetEnemyMaterialId creates both
 * copies the first time it sees a source material and returns that material's instance id. The two
 * getters take that id as their key.
 */
using System.Collections.Generic;
using UnityEngine;
using aldetor;

namespace aldetor {
    //Materials/Shaders need to be loaded into memory at startup, and swapped on the Renderer at runtime
    public class ShaderManager {
        static private Shader   enemyShipShader = null;
        static public Shader    EnemyShipShader {
            get { return enemyShipShader; }
        }

        static private Shader   enemyShipShader_alpha = null;
        static public Shader    EnemyShipShader_Alpha {
            get { return enemyShipShader_alpha; }
        }

        static private readonly int  alphaId;
        static public int       AlphaId {
            get { return alphaId; }
        }

        static private  ShaderManager   instance = null;
        static public   ShaderManager   Instance {
            get {
                if (instance == null) {
                    instance = new ShaderManager();
                }
                return instance;
            }
        }

        /// <summary>
        /// Runs once before first static access; Shader.Find returns null when the shader is not
        /// found in the build.
        /// </summary>
        static ShaderManager() {
            enemyShipShader = Shader.Find("AldeTor/Enemy/Ship Shader");
            enemyShipShader_alpha = Shader.Find("AldeTor/Enemy/Ship Shader (Alpha)");
            // The property id is looked up once so SetFloat calls avoid string lookups.
            alphaId = Shader.PropertyToID("_Alpha");
        }


        private Dictionary<int, Material>
                                enemyDefaultMaterials = new Dictionary<int, Material>();

        private Dictionary<int, Material> 
                                enemyFadeMaterials = new Dictionary<int, Material>();

        /// <summary>
        /// Keyed by the source material's instance id; repeated calls with the same material reuse
        /// the existing copies.
        /// </summary>
        public int GetEnemyMaterialId(Material _mat) {
            int id = _mat.GetInstanceID();
            if (enemyDefaultMaterials.ContainsKey(id) == false) {
                Material mat = new Material(_mat);
                mat.shader = ShaderManager.EnemyShipShader;
                enemyDefaultMaterials.Add(id, mat);
            }
            if (enemyFadeMaterials.ContainsKey(id) == false) {
                Material mat = new Material(_mat);
                mat.shader = ShaderManager.EnemyShipShader_Alpha;
                
                // The fade copy starts fully opaque at alpha 1.
                mat.SetFloat(ShaderManager.AlphaId, 1.0f);
                enemyFadeMaterials.Add(id, mat);
            }
            return id;
        }

        /// <summary>
        /// Null for an id never passed through GetEnemyMaterialId.
        /// </summary>
        public Material GetEnemyDefaultMaterial(int _id) {
            if (enemyDefaultMaterials.ContainsKey(_id)) {
                return enemyDefaultMaterials[_id];
            }
            return null;
        }

        public Material GetEnemyFadingMaterial(int _id) {
            if (enemyFadeMaterials.ContainsKey(_id)) {
                return enemyFadeMaterials[_id];
            }
            return null;
        }
    }
}
