/*
 * Stores a Bitmap property value as a Base64 string of PNG bytes and rebuilds it from such a
 * string. ToString saves the image on the main thread and encodes the stream's buffer; parse
 * decodes, copies the image and hands it to setValue, with an empty string giving a null value.
 */
using System;
using System.Drawing;
using telrara.Helpers;
using telrara.Objects;
using System.Drawing.Imaging;
using System.IO;

namespace zennoren.Maps
{
  public class CDrawingBitmapProperty : CProperty<Bitmap>
  {
    public CDrawingBitmapProperty()
    {
      return;
    }

    public CDrawingBitmapProperty(string name, IObject linkedObject, string fieldName)
      : base(name, linkedObject, fieldName)
    {
      return;
    }

    public override string ToString()
    {
      string bitmapStr = "";
      
      if (_value != null)
      {
        // Syncs with the bound field first so the encoded image is the current one.
        synchronizeField();

        using (MemoryStream stream = new MemoryStream())
        {
            // преобразование картиночного потока должно выполняться в основном потоке
            ThreadHelper.RunInMainThreadWait(() => _value.Save(stream, ImageFormat.Png));

            stream.Seek(0, SeekOrigin.Begin);
            bitmapStr = Convert.ToBase64String(stream.GetBuffer());
        }
      }

      return bitmapStr;
    }

    public override bool parse(string str)
    {
      Bitmap bitmap = null;
      
      if (str.Length > 0)
      {
        // Text that is not valid Base64 makes FromBase64String throw FormatException instead of
        // parse returning false.
        byte[] image_bytes = Convert.FromBase64String(str);

        using (MemoryStream stream = new MemoryStream(image_bytes))
        using (Bitmap source = new Bitmap(stream))
        {
          // Copying into a new Bitmap lets the image outlive the stream and the source bitmap,
          // which GDI+ otherwise needs kept open.
          bitmap = new Bitmap(source);
        }
      }

      return setValue(bitmap);
    }
  }
}
