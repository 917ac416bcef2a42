/*
 * Loads OBJ models through Eyeshot's ReadOBJ and keeps each parsed file in a static cache keyed by
 * path, reparsing only when the file's last-write time differs from the recorded one. Each call
 * fills the ref arrays with fresh clones of the cached entities and materials and returns true; it
 * returns false, leaving the arrays untouched, only when the path was never loaded and the file
 * does not exist.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace zennoren.Model3D
{
    public static class C3DModelManager
    {
        /// <summary>
        /// Both dictionaries are filled and emptied together, so a path in _3d_model_cache always
        /// has a date here.
        /// </summary>
        private static readonly Dictionary<string, DateTime> _file_dates = new();
        private static readonly Dictionary<string, devDept.Eyeshot.Translators.ReadOBJ> _3d_model_cache = new();

        public static bool LoadModel(string path, ref devDept.Eyeshot.Entities.Entity[] entities, ref devDept.Graphics.Material[] materials)
        {
            bool res = false;
            string currPath = path;
            // A cached path whose file has since vanished skips this block and is still served
            // from the cache below.
            if (File.Exists(currPath))
                if (!_3d_model_cache.ContainsKey(path) || (_file_dates[path] != new FileInfo(path).LastWriteTime))
                {
                    if (_3d_model_cache.ContainsKey(path))
                    {
                        _3d_model_cache.Remove(path);
                        _file_dates.Remove(path);
                    }

                    devDept.Eyeshot.Translators.ReadOBJ file = new devDept.Eyeshot.Translators.ReadOBJ(currPath);
                    file.DoWork();
                    _3d_model_cache.Add(path, file);
                    _file_dates.Add(path, new FileInfo(path).LastWriteTime);

                    // Suffixing names with the path's hash in hex, e.g. "Steel" becoming
                    // "Steel_00FF" for hash 255, keeps same-named materials from different files
                    // apart; entities are renamed too so they still match their materials.
                    string pref = path.GetHashCode().ToString("X4");

                    foreach (devDept.Eyeshot.Entities.Entity item in file.Entities)
                        item.MaterialName = item.MaterialName + "_" + pref;

                    foreach (devDept.Graphics.Material item in file.Materials)
                        item.Name = item.Name + "_" + pref;

                    res = true;
                }

            if (_3d_model_cache.ContainsKey(path))
            {
                entities = new devDept.Eyeshot.Entities.Entity[_3d_model_cache[path].Entities.Length];
                for (int i = 0; i < _3d_model_cache[path].Entities.Length; i++)
                {
                    devDept.Eyeshot.Entities.Entity entity = (_3d_model_cache[path].Entities[i].Clone() as devDept.Eyeshot.Entities.Entity);
                    entity.UpdateBoundingBox(null);
                    entities[i] = entity;
                }
                materials = new devDept.Graphics.Material[_3d_model_cache[path].Materials.Count];
                for (int i = 0; i < _3d_model_cache[path].Materials.Count; i++)
                {
                    devDept.Graphics.Material mat = (_3d_model_cache[path].Materials[i].Clone() as devDept.Graphics.Material);
                    materials[i] = mat;
                }
                res = true;
            }

            return res;
        }
    }
}
