using UnityEngine;

namespace TortaVel
{
    public class ShaderReplacment
    {
        // Bundled materials carry a copy of the shader: take the game's shader of the same name
        public void ReplaceShadersInObject(GameObject gameObject)
        {
            foreach (Renderer renderer in gameObject.GetComponentsInChildren<Renderer>(true))
            {
                foreach (Material material in renderer.sharedMaterials)
                {
                    Shader shader = material.shader == null ? null : Shader.Find(material.shader.name);
                    if (shader != null)
                    {
                        material.shader = shader;
                    }
                }
            }
        }
    }
}
