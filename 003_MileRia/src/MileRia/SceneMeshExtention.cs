/*
 * Walks the scene tree depth-first and groups each object that carries a mesh under an extruder
 * key; the public method starts the walk from each top-level child and AddMeshes recurses from
 * there.
 */
namespace MileRia
{
    using System.Collections.Generic;
    using ZenbeLio.DataConverters3D;

    public static class SceneMeshExtention
    {
        /// <summary>
        /// Groups the scene's meshes by the extruder that prints them: -2 for support meshes,
        /// otherwise the mesh's material index, with defaultMaterialIndex for meshes that have none.
        /// </summary>
        public static Dictionary<int, List<IObject3D>> GetMeshChildrenWithMaterial(this InteractiveScene scene, int defaultMaterialIndex)
        {
            var meshes = new Dictionary<int, List<IObject3D>>();
            foreach (var child in scene.Children)
            {
                AddMeshes(child, defaultMaterialIndex, meshes);
            }

            return meshes;
        }

        private static void AddMeshes(IObject3D item, int defaultMaterialIndex, Dictionary<int, List<IObject3D>> meshes)
        {
            if (item.Mesh != null)
            {
                var materialIndex = item.WorldMaterialIndex();
                // Support wins over material: a support mesh with material index 1 still goes
                // under -2, while a printed mesh with index -1 and default 0 goes under 0.
                var key = item.OutputType == PrintOutputTypes.Support ? -2 : (materialIndex < 0 ? defaultMaterialIndex : materialIndex);
                if (!meshes.TryGetValue(key, out var list))
                {
                    meshes[key] = list = new List<IObject3D>();
                }

                list.Add(item);
            }

            // Children are visited even when the parent has a mesh.
            foreach (var child in item.Children)
            {
                AddMeshes(child, defaultMaterialIndex, meshes);
            }
        }
    }
}
