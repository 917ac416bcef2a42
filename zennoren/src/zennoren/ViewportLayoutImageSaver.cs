using System;
using System.Collections.Generic;
using System.Linq;
using telrara.Helpers;
using telrara.Objects;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;
using zennoren.BaseClasses;
using zennoren.BaseClasses.Apparates;
using zennoren.BaseClasses.Calculation;
using ConfigBusBuffers = zennoren.BaseClasses.ConfigBusBuffers;
using zennoren.BaseClasses.Results;
using zennoren.Objects;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace zennoren
{
    public static class ViewportLayoutImageSaver
    {
        /// <summary>
        /// Frames the selected object and its related geometry, renders the viewport, scales the
        /// image and writes it to filename; any failure is rethrown as ScreenshotException carrying
        /// the file name.
        /// </summary>
        public static void CreateScreenshot(IObject selectedObject, ImageFormat format, string filename)
        {
            var viewportLayout = ViewportLayoutHelper.ViewportLayout;
            if (!viewportLayout.Dispatcher.CheckAccess())
            {
                viewportLayout.Dispatcher.Invoke(() => CreateScreenshot(selectedObject, format, filename));
                return;
            }

            try
            {
                var cursor = selectedObject.Model.Cursor;
                var oldItem = cursor.Object;

                var factory = selectedObject.Model.getFirstObject<IFactory>();

                // Адаптивная высота
                // Задаем высоту согласно настройкам аспекта
                switch ((ConfigBusBuffers.AspectRatio)factory.ReportImagesAspectRatio)
                {
                    case ConfigBusBuffers.AspectRatio.Ratio4_3:
                        // For a width of 1330 pixels this gives a height of 1000.
                        viewportLayout.Height = viewportLayout.ActualWidth / 1.33; // ≈ соотношение 4:3
                        break;
                    case ConfigBusBuffers.AspectRatio.Ratio3_2:
                        viewportLayout.Height = viewportLayout.ActualWidth / 1.5;  // ≈ соотношение 3:2
                        break;
                    default:
                        viewportLayout.Height = viewportLayout.ActualWidth / 1.78;  // ≈ соотношение 16:9
                        break;
                }


                // Points the model cursor at the selected object for the shot; the previous object
                // is put back after saving.
                cursor.Object = selectedObject;

                if (selectedObject is IGraphicObject selectedGraphicObject)
                {
                    List<Entity> _entities = new List<Entity>();
                    var entity = selectedGraphicObject.GetEntity();
                    // Only a visible own entity is included, while child entities are added
                    // whatever their visibility.
                    if (entity != null && entity.Visible)
                        _entities.Add(entity);

                    var childObjects = selectedObject.GetAllChildsCast<IGraphicObject>();
                    foreach (var childObject in childObjects)
                    {
                        var childEntity = childObject.GetEntity();
                        if (childEntity != null)
                            _entities.Add(childEntity);
                    }

                    if (selectedObject.getObjectCast<IObjectWithSubstance>() is IObjectWithSubstance objWithSubstance)
                    {
                        var entityWithSubstance = objWithSubstance as IGraphicObject;
                        if (entityWithSubstance?.GetEntity() is Entity entitySubstance)
                            _entities.Add(entitySubstance);

                        if (objWithSubstance is IFuelStationSection surroundingsObject)
                        {
                            var entitySurroundingsObject = surroundingsObject.Station.GetEntity();
                            if (entitySurroundingsObject != null)
                                _entities.Add(entitySurroundingsObject);
                        }
                    }

                    if (selectedObject is IRiskObject riskObject && riskObject.FieldPoints?.GetEntity() is Entity fieldPointsEntity)
                    {
                        if (fieldPointsEntity.Visible) _entities.Add(fieldPointsEntity);
                    }

                    if (_entities.Any())
                    {
                        // Framing uses only the first entity's data to decide the extra zoom-out,
                        // so list order matters.
                        viewportLayout.ZoomFit(_entities, false, 60);
                        if (_entities[0].EntityData is IPointResult) viewportLayout.ZoomCamera(-100);
                        if (_entities[0].EntityData is IPolylineResult) viewportLayout.ZoomCamera(-50);
                    }
                    else
                        viewportLayout.ZoomFit(false, 20);
                }
                else viewportLayout.ZoomFit(false, 20);

                viewportLayout.Invalidate();
                // Lets pending UI work run so the new height and camera are applied before
                // rendering.
                ThreadHelper.DoEvents();

                using (Bitmap img = viewportLayout.RenderToBitmap(1.0, true, true))
                {
                    // Scaling uses the factory's resolution factor, clamped to 0.1–1.0 inside the
                    // helper.
                    using (var reducedImage = GetBitmapWithReducedResolution(img, factory.ReportImagesResolution))
                    {
                        if (format == ImageFormat.Jpeg)
                        {
                            CreateInfoParameters(out var myImageCodecInfo, out var myEncoderParameters);
                            reducedImage.Save(filename, myImageCodecInfo, myEncoderParameters);
                        }
                        else
                            reducedImage.Save(filename, format);
                    }
                }

                // Skipped when an exception is thrown above, leaving the selected object on the
                // cursor.
                cursor.Object = oldItem;
            }
            catch (Exception e)
            {
                throw new ScreenshotException(e, "Имя файла: " + filename);
            }
        }

        /// <summary>
        /// Метод устанавливает параметры для сохранения изображений в формате JPEG.
        ///
        /// Создает структуру параметров кодирования с указанием качества сжатия 80%.
        ///
        /// Возвращает информацию о кодеке и настроенные параметры для сохранения.
        /// </summary>
        /// <param name="myImageCodecInfo">Выходной параметр - информация о кодеке JPEG</param>
        /// <param name="myEncoderParameters">Выходной параметр - настроенные параметры кодирования с качеством 80%</param>
        public static void CreateInfoParameters(out ImageCodecInfo myImageCodecInfo, out EncoderParameters myEncoderParameters)
        {
            // Get an ImageCodecInfo object that represents the JPEG codec
            myImageCodecInfo = GetEncoderInfo("image/jpeg");

            // Create an Encoder object for quality
            System.Drawing.Imaging.Encoder myEncoder = System.Drawing.Imaging.Encoder.Quality;

            // Create an EncoderParameters object
            // An EncoderParameters object has an array of EncoderParameter objects.
            // In this case, there is only one EncoderParameter object in the array
            myEncoderParameters = new EncoderParameters(1);

            // Quality level 80
            EncoderParameter myEncoderParameter = new EncoderParameter(myEncoder, 80L);
            // If no JPEG encoder is installed the codec info is null and the later Save call
            // fails.
            myEncoderParameters.Param[0] = myEncoderParameter;
        }

        /// <summary>
        /// Метод получает информацию о кодеке изображения по указанному MIME-типу.
        ///
        /// Находит подходящий кодек в системе для работы с форматом изображения.
        /// Если кодек не найден, возвращает null.
        /// </summary>
        /// <param name="mimeType">MIME-тип изображения (например, "image/jpeg", "image/png")</param>
        /// <returns>Информация о кодеке или null если кодек не найден</returns>
        private static ImageCodecInfo GetEncoderInfo(string mimeType)
        {
            ImageCodecInfo[] encoders;
            encoders = ImageCodecInfo.GetImageEncoders();
            for (int i = 0; i < encoders.Length; ++i)
            {
                if (encoders[i].MimeType == mimeType)
                    return encoders[i];
            }
            return null;
        }

        /// <summary>
        /// Метод получает уменьшенную версию изображения.
        ///
        /// Выполняет уменьшение изображения с высоким качеством рендеринга.
        /// Настраивает параметры графического контекста для обеспечения высокого качества.
        /// </summary>
        /// <param name="source">Исходное изображение для уменьшения разрешения</param>
        /// <param name="imagesResolution">Коэффициент уменьшения разрешения (0.1-1.0)</param>
        /// <returns>Уменьшенное изображение с высоким качеством</returns>
        /// <exception cref="ArgumentNullException">Если source равен null</exception>
        public static Bitmap GetBitmapWithReducedResolution(Bitmap source, double imagesResolution)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));

            // Коэффициент по оси X и по оси Y от 0.1 до 1.0
            imagesResolution = Math.Max(0.1, Math.Min(1.0, imagesResolution));

            // Truncation could give zero for very small images, so at least one pixel is kept; a
            // 1920-wide source at 0.5 becomes 960.
            int newWidth = Math.Max(1, (int)(source.Width * imagesResolution));
            int newHeight = Math.Max(1, (int)(source.Height * imagesResolution));

            var bmp = new Bitmap(newWidth, newHeight, source.PixelFormat);
            bmp.SetResolution(source.HorizontalResolution, source.VerticalResolution);

            using (var g = Graphics.FromImage(bmp))
            {
                // SourceCopy writes pixels as they are instead of blending them over the blank
                // target.
                g.CompositingMode = CompositingMode.SourceCopy;
                g.CompositingQuality = CompositingQuality.HighQuality;
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.SmoothingMode = SmoothingMode.HighQuality;
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;

                var destRect = new Rectangle(0, 0, newWidth, newHeight);
                var srcRect = new Rectangle(0, 0, source.Width, source.Height);

                using (var ia = new ImageAttributes())
                {
                    // Mirrored tiling makes the bicubic filter sample reflected pixels at the
                    // edges rather than transparent ones, avoiding a dark border.
                    ia.SetWrapMode(WrapMode.TileFlipXY);
                    g.DrawImage(source, destRect, srcRect.X, srcRect.Y, srcRect.Width, srcRect.Height, GraphicsUnit.Pixel, ia);
                }
            }

            return bmp;
        }

    }
}
