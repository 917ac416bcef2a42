using telrara.Helpers;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using static System.Math;
using Entity = devDept.Eyeshot.Entities.Entity;
using Mesh = devDept.Eyeshot.Entities.Mesh;

namespace zennoren
{
    public static class EyeShotEntityHelper
    {
        /// <summary>
        /// Shared model used by all helpers below; Initialize must be called before any of them, or
        /// they throw on a null model.
        /// </summary>
        private static devDept.Eyeshot.Model Model;
        public static void Initialize(devDept.Eyeshot.Model model) => Model = model;

        public static void DisposeAndRemove(this Entity entity)
        {
            // Removal and disposal run on the main thread and the caller waits; a null entity is
            // ignored.
            ThreadHelper.RunInMainThreadWait(() =>
            {
                if (entity != null)
                {
                    Model.Entities.Remove(entity);
                    entity.Dispose();
                }
            });
        }

        public static void DisposeAndRemove(this Block entity)
        {
            ThreadHelper.RunInMainThreadWait(() =>
            {
                if (entity != null)
                {
                    Model.Blocks.Remove(entity);
                    entity.Dispose();
                }
            });
        }

        public static void AddToModel(this Block entity)
        {
            ThreadHelper.RunInMainThreadWait(() =>
            {
                if (entity != null)
                {
                    Model.Blocks.Add(entity);
                }
            });
        }

        /// <summary>
        /// Метод добавляет блок на модель с автоматической окраской всех компонентов в указанный цвет.
        ///
        /// Выполняет сложную логику окраски компонентов блока:
        /// 1. Проходит по всем элементам блока
        /// 2. Пропускает элементы с материалом "Cylinder" (если задан параметр)
        /// 3. Сбрасывает материал у остальных элементов для корректной окраски
        /// 4. Пытается очистить старые материалы если они больше не используются
        /// 5. Устанавливает новый цвет для всех элементов блока
        /// 6. Добавляет блок в модель
        /// </summary>
        /// <param name="entity">Блок для добавления на модель (может быть null)</param>
        /// <param name="color">Цвет для окраски всех компонентов блока</param>
        /// <param name="color_only_for_3d_model">Если true - применяется только к элементам с меткой "3DMODEL"</param>
        public static void AddToModel(this Block entity, Color color, bool color_only_for_3d_model = true)
        {
            ThreadHelper.RunInMainThreadWait(() =>
            {
                if (entity != null)
                {
                    const string supportObjectGeometry = "Cylinder";
                    foreach (var ent in entity.Entities)
                    {
                        // An element is recolored only when it passes the 3DMODEL filter and its
                        // material does not start with "Cylinder", which marks support geometry
                        // kept as is.
                        if ((!color_only_for_3d_model || "3DMODEL".Equals(ent.EntityData)) &&
                            (string.IsNullOrEmpty(ent.MaterialName) || !ent.MaterialName.StartsWith(supportObjectGeometry, StringComparison.Ordinal)))
                        {
                            if (!string.IsNullOrEmpty(ent.MaterialName))
                            {
                                string oldMaterialName = ent.MaterialName;
                                // The material is cleared before the usage search so this element
                                // no longer counts as a user.
                                ent.MaterialName = "";
                                try
                                {
                                    var entitiesWithMaterial = EntityWithMaterialName(oldMaterialName);
                                    // The old material is removed from the model only when nothing
                                    // else, in entities or blocks, still uses it; errors here are
                                    // swallowed.
                                    if (!entitiesWithMaterial.Any()) Model.Materials.TryRemove(oldMaterialName);
                                }
                                catch (Exception)
                                {
                                }
                            }
                            ent.Color = color;
                        }
                    }
                    // The block is added after recoloring, so coloring never touches a block
                    // already in the model.
                    Model.Blocks.Add(entity);
                }
            });
        }

        /// <summary>
        /// Метод получает все объекты в модели EyeShot, которые используют указанный материал.
        ///
        /// Выполняет поиск по всем объектам модели:
        /// 1. Сначала проверяет обычные объекты (Entity) на совпадение имени материала
        /// 2. Затем проверяет объекты в блоках (Block) на совпадение имени материала
        /// 3. Возвращает список всех найденных объектов
        /// </summary>
        /// <param name="MaterialName">Имя материала для поиска</param>
        /// <returns>Список объектов, использующих указанный материал</returns>
        private static List<Entity> EntityWithMaterialName(string MaterialName)
        {
            List<Entity> list = new List<Entity>();
            // A full scan of all entities and block contents on every call, so cost grows with
            // model size.
            foreach (Entity entity in Model.Entities)
            {
                if (entity.MaterialName == MaterialName)
                    list.Add(entity);
            }

            foreach (Block block in Model.Blocks)
            {
                foreach (Entity ent in block.Entities)
                {
                    if (ent.MaterialName == MaterialName)
                        list.Add(ent);
                }
            }
            return list;
        }

        /// <summary>
        /// Метод добавляет элемент геометрии на модель EyeShot.
        ///
        /// Выполняет операцию в главном потоке для корректного взаимодействия с EyeShot:
        /// 1. Проверяет, что элемент не равен null
        /// 2. Добавляет элемент в коллекцию объектов модели
        /// </summary>
        /// <param name="entity">Элемент геометрии для добавления (может быть null)</param>
        public static void AddToModel(this Entity entity)
        {
            ThreadHelper.RunInMainThreadWait(() =>
            {
                if (entity != null)
                {
                    Model.Entities.Add(entity);
                }
            });
        }

        /// <summary>
        /// Метод добавляет элемент геометрии на модель EyeShot с указанным цветом.
        ///
        /// Выполняет операцию в главном потоке для корректного взаимодействия с EyeShot:
        /// 1. Проверяет, что элемент не равен null
        /// 2. Добавляет элемент в коллекцию объектов модели с указанием цвета
        /// </summary>
        /// <param name="entity">Элемент геометрии для добавления (может быть null)</param>
        /// <param name="color">Цвет для окраски добавляемого элемента</param>
        public static void AddToModel(this Entity entity, Color color)
        {
            ThreadHelper.RunInMainThreadWait(() =>
            {
                if (entity != null)
                {
                    Model.Entities.Add(entity, color);
                }
            });
        }

        /// <summary>
        /// Метод пытается добавить элемент геометрии на модель EyeShot, только если его там нет.
        ///
        /// Выполняет операцию в главном потоке для корректного взаимодействия с EyeShot:
        /// 1. Проверяет, что элемент не равен null
        /// 2. Проверяет, что элемент еще не добавлен в модель
        /// 3. Если элемента нет в модели, добавляет его
        /// </summary>
        /// <param name="entity">Элемент геометрии для добавления (может быть null)</param>
        public static void TryAddToModel(this Entity entity)
        {
            ThreadHelper.RunInMainThreadWait(() =>
            {
                if (entity != null)
                {
                    if (!Model.Entities.Contains(entity))
                    {
                        Model.Entities.Add(entity);
                    }
                }
            });
        }

        /// <summary>
        /// Метод пытается удалить элемент геометрии из модели EyeShot, только если он там есть.
        /// Выполняет операцию в главном потоке для корректного взаимодействия с EyeShot:
        /// 1. Проверяет, что элемент не равен null
        /// 2. Проверяет, что элемент есть в модели
        /// 3. Если элемент есть в модели, удаляет его
        /// </summary>
        /// <param name="entity">Элемент геометрии для удаления (может быть null)</param>
        public static void TryRemoveFromModel(this Entity entity)
        {
            ThreadHelper.RunInMainThreadWait(() =>
            {
                if (entity != null)
                {
                    if (Model.Entities.Contains(entity)) Model.Entities.Remove(entity);
                }
            });
        }

        public static void AddToModel(this Material material)
        {
            ThreadHelper.RunInMainThreadWait(() =>
            {
                if (material != null)
                {
                    if (!Model.Materials.Contains(material)) Model.Materials.Add(material);

                }
            });
        }

        /// <summary>
        /// Метод пытается получить определение блока по ссылке блока из модели EyeShot.
        /// </summary>
        /// <param name="blockReference">Ссылка на блок для поиска определения</param>
        /// <param name="block">Выходной параметр - найденное определение блока</param>
        /// <returns>True если определение блока найдено, иначе false</returns>
        public static bool TryGetValue(this BlockReference blockReference, out Block block)
        {
            // Throws on a null reference because its block name is read before the lookup.
            return Model.Blocks.TryGetValue(blockReference.BlockName, out block);
        }

        public static Grid GetGrid() => Model?.GetGrid();

        /// <summary> The results of FindSupportObjectGeometry (Import3DModelWindow compares with them). </summary>
        public enum FindSupportObjectGeometryError { Successfully = 0, Invalid = -1, Box = 1 }

        /// <summary>
        /// Метод находит элемент, имя материала которого начинается с "Cylinder", в списке сущностей.
        ///
        /// Выполняет поиск в обратном порядке.
        /// Возвращает 0 если элемент найден или -1 если искомый элемент отсутствует.
        /// </summary>
        /// <param name="Entities">Список сущностей для поиска</param>
        /// <param name="entityResult">Выходной параметр - найденный элемент или null</param>
        /// <returns>0 если элемент найден или -1 если элемент не найден</returns>
        public static int FindSupportObjectGeometry(List<Entity> Entities, out devDept.Eyeshot.Entities.Entity entityResult)
        {
            entityResult = null;
            if (Entities.Any())
            {
                const string supportObjectGeometry = "Cylinder";
                // Searching from the end returns the last matching element in the list.
                for (int i = Entities.Count - 1; i >= 0; i--)
                {
                    var entity = Entities[i];

                    // Requires the name to be strictly longer than "Cylinder", so a material named
                    // exactly "Cylinder" is not matched here, unlike in AddToModel.
                    if (!string.IsNullOrEmpty(entity.MaterialName) &&
       entity.MaterialName.Length > supportObjectGeometry.Length &&
       entity.MaterialName.Substring(0, supportObjectGeometry.Length) == supportObjectGeometry)
                    {
                        entityResult = entity;
                        return 0;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Метод проверяет, что список точек содержит только уникальные координаты.
        ///
        /// Выполняет попарное сравнение всех точек в списке:
        /// 1. Для каждой пары точек вычисляет расстояние между ними
        /// 2. Если найдена пара точек с расстоянием не больше 1e-10, возвращает false
        /// 3. Если все точки уникальны, возвращает true
        /// </summary>
        /// <param name="vertices">Список точек для проверки</param>
        /// <returns>True если все точки уникальны, false если есть совпадающие точки</returns>
        public static bool IsUniqPoints(List<Point3D> vertices)
        {
            // Quadratic pairwise check with an absolute tolerance of 1e-10 in model units.
            for (var i = 0; i < vertices.Count - 1; i++)
            {
                for (var j = i + 1; j < vertices.Count; j++)
                {
                    if ((vertices[i].DistanceTo(vertices[j]) <= 1E-10))
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Метод удаляет дубликаты точек из списка, оставляя только уникальные.
        ///
        /// Сначала проверяет, есть ли вообще дубликаты в списке:
        /// 1. Если дубликатов нет, возвращает исходный список
        /// 2. Если дубликаты есть, создает копию списка
        /// 3. Выполняет попарное сравнение точек в копии
        /// 4. Для найденных дубликатов удаляет вторую точку из пары
        /// 5. Возвращает новый список только с уникальными точками
        /// </summary>
        /// <param name="vertices">Исходный список точек с возможными дубликатами</param>
        /// <returns>Новый список с удаленными дубликатами</returns>
        public static List<Point3D> GetUniqPoints(List<Point3D> vertices)
        {
            if (IsUniqPoints(vertices))
                return vertices;

            var newVertices = new List<Point3D>(vertices);
            for (var i = 0; i < newVertices.Count - 1; i++)
            {
                for (var j = i + 1; j < newVertices.Count; j++)
                {
                    if ((newVertices[i].DistanceTo(newVertices[j]) <= 1E-10))
                        newVertices.RemoveAt(j--);
                }
            }
            return newVertices;
        }

        /// <summary>
        /// Метод создает 3D полигон из контурных точек с заданной высотой.
        ///
        /// Выполняет геометрическую операцию:
        /// 1. Создает массивы точек для нижней и верхней сторон полигона
        /// 2. Генерирует треугольники для боковых поверхностей полигона
        /// 3. Триангулирует контур для нижней и верхней поверхностей
        /// 4. Объединяет все элементы в единый 3D меш
        /// </summary>
        /// <param name="vertices">Список точек контурной линии в 2D плоскости</param>
        /// <param name="height">Высота полигона в метрах</param>
        /// <returns>3D меш полигона</returns>
        public static Mesh CreatePolygon3D(List<Point3D> vertices, double height)
        {
            // Each vertex becomes two points, bottom at z 0 and top at z height, so vertex i has
            // indices 2i and 2i+1.
            var ptList = new List<Point3D>();
            var triangles = new List<IndexTriangle>();
            foreach (var t in vertices)
            {
                ptList.Add(new Point3D(t.X, t.Y, 0));
                ptList.Add(new Point3D(t.X, t.Y, height));
            }

            for (int i = 0; i < vertices.Count; i++)
            {
                // The last side wraps to vertex 0, closing the loop; the input must not repeat its
                // first point at the end.
                var j = i + 1 == vertices.Count ? 0 : i + 1;

                // Two triangles per side form a quad between vertices i and j.
                triangles.Add(new IndexTriangle(i * 2, i * 2 + 1, j * 2));
                triangles.Add(new IndexTriangle(i * 2 + 1, j * 2 + 1, j * 2));
            }

            using (var myRegion = devDept.Eyeshot.Entities.Region.CreatePolygon(vertices.ToArray()))
            {
                // Regen must run before Triangles is read, since the triangulation is built there.
                myRegion.Regen(null);
                foreach (var s in myRegion.Triangles)
                {
                    // Region triangle indices refer to input vertices, so doubling gives the
                    // bottom point and doubling plus one the top point.
                    triangles.Add(new IndexTriangle(s.V1 * 2, s.V3 * 2, s.V2 * 2));
                    triangles.Add(new IndexTriangle(s.V1 * 2 + 1, s.V2 * 2 + 1, s.V3 * 2 + 1));
                }
            }

            var mesh =
                new Mesh(ptList, triangles)
                {
                    ColorMethod = colorMethodType.byEntity,
                    LightWeight = true,
                    LineWeight = float.NaN
                };
            return mesh;
        }

        public static void Test()
        {
            double diameter = 35;
            string materialName = "FireMaterial";

            // Генерируем процедурную текстуру
            var firetexture = FireEffectGenerator.GenerateFireTexture(256, 512);

            // Создаем материал с огненной текстурой
            var fireMaterial = new Material(materialName, Color.OrangeRed, Color.Black, 0, 0, firetexture) { Diffuse = Color.FromArgb(240, Color.White) };

            // Добавляем материал в модель
            Model.Materials.Add(fireMaterial);

            // Создаем конус
            var cone = devDept.Eyeshot.Entities.Mesh.CreateCone(5, 0.1, diameter);
            cone.Translate(10, 0, 0);

            // Применяем материал к конусу
            cone.ApplyMaterial(materialName, devDept.Eyeshot.textureMappingType.Sequential, 1.0, 1.5);
            cone.EdgeStyle = devDept.Eyeshot.Entities.Mesh.edgeStyleType.None;

            // Добавляем конус в модель
            AddToModel(cone);

            string materialName1 = "BurnerTexture";

            // CREATE MATERIAL
            Model.Materials.Add(new Material(materialName1, Color.OrangeRed, Color.Black, 0, 0, (Bitmap)Image.FromFile("BurnerTexture.png")) { Diffuse = Color.FromArgb(150, Color.White) });

            var cone1 = devDept.Eyeshot.Entities.Mesh.CreateCone(5, 0.1, diameter);
            cone1.Translate(30, 0, 0);

            cone1.ApplyMaterial(materialName1, devDept.Eyeshot.textureMappingType.Sequential, 1.0, 1.5);
            cone1.EdgeStyle = devDept.Eyeshot.Entities.Mesh.edgeStyleType.None;

            AddToModel(cone1);

            var sphere = devDept.Eyeshot.Entities.Mesh.CreateSphere(diameter, 32, 32);
            sphere.Translate(-diameter, 0, 0);

            sphere.ApplyMaterial(materialName1, textureMappingType.Spherical);
            sphere.EdgeStyle = devDept.Eyeshot.Entities.Mesh.edgeStyleType.None;

            AddToModel(sphere);

        }

        public static void TestMesh()
        {
            // Создаем полигон с 4-мя точками
            var polygon = new Polygon2D(new List<Point2D>() { new Point2D(0, 0), new Point2D(30, 0), new Point2D(30, 20), new Point2D(0, 20) });
            double height = 10.0;
        }
    }

}
