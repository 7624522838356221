/*
 * Loads image libraries from disk, keeps them in a static cache keyed by name, and exports their
 * images to folders. get chooses a loader by file extension or tries both extensions, and caches
 * only libraries that load. exportWil writes every image as a BMP with a placement text file.
 * exportOneImage writes one image at a time as a PNG, going through a BMP in a tempImage subfolder
 * that deleteTemp later removes. Before saving, GeneralConvert turns pure black transparent, and
 * MagicConvert can optionally set alpha from each pixel's brightness.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using WpfApp1.tools;

namespace WpfApp1
{
    /*
     * 图片库
     */
    class ImageLibraries
    {
        /// <summary>
        /// Keyed by the caller's name, not by path. A name keeps its first loaded library until
        /// remove drops it, even if a later get passes a different path for that name.
        /// </summary>
        private static Dictionary<String, ImageLibrary> libraries =
                   new Dictionary<string, ImageLibrary>();

        /// <summary>
        /// A cache hit returns at once. Otherwise an existing file is loaded by its extension, and
        /// any extension other than wil or wzl returns null. A missing file is retried with the
        /// extension swapped to wil, then to wzl. Libraries that fail to load are never cached, so
        /// a later call tries the disk again.
        /// </summary>
        public static ImageLibrary get(String libName, String libPath)
        {
            if (libraries.ContainsKey(libName))
            {
                return libraries[libName];
            }
            //首先判断缺省路径是否存在
            if (System.IO.File.Exists(libPath))
            {
                //先根据扩展名判断文件类型
                string extension = Path.GetExtension(libPath);
                // ToLower lets ".WIL" and ".Wil" match as well.
                if (extension.ToLower().Equals(".wil"))
                {
                    Wil wil = new Wil(libPath);
                    if (wil.isLoaded())
                    {
                        libraries.Add(libName, wil);
                        return wil;
                    }
                }
                else if (extension.ToLower().Equals(".wzl"))
                {
                    WpfApp1.tools.Wzl wzl = new WpfApp1.tools.Wzl(libPath);
                    if (wzl.isLoaded())
                    {
                        libraries.Add(libName, wzl);
                        return wzl;
                    }
                }
            }
            else
            {
                //wil和wzl都试试
                Wil wil = new Wil(Path.ChangeExtension(libPath, "wil"));
                // ChangeExtension replaces an existing extension or appends one, so "libs\a" and
                // "libs\a.wzl" both become "libs\a.wil" for this first attempt.
                if (wil.isLoaded())
                {
                    libraries.Add(libName, wil);
                    return wil;
                }
                else
                {
                    WpfApp1.tools.Wzl wzl = new WpfApp1.tools.Wzl(Path.ChangeExtension(libPath, "wzl"));
                    if (wzl.isLoaded())
                    {
                        libraries.Add(libName, wzl);
                        return wzl;
                    }
                }
            }
            // Reached for an unsupported extension or when neither loader reports isLoaded;
            // nothing is added to the cache.
            return null;
        }

        /**
         * 将一个图片库从缓存中去掉
         */
        public static void remove(String libName)
        {
            // Removing an unknown name does nothing; after a removal, the next get for that name
            // loads from disk again.
            if (libraries.ContainsKey(libName))
            {
                libraries.Remove(libName);
            }
        }

        /**
         * 导出wil
         */
        public static void exportWil(String dir, String ilName, ImageLibrary il)
        {
            if (il == null)
                return;

            // Paths are joined with backslashes, giving dir\ilName\<name>.bmp for images and
            // dir\ilName\Placements\<name>.txt for offsets. Both use the same name from
            // Util.formatImageName(i).
            String libPath = dir + "\\" + ilName;
            //图片库目录不存在，创建一个
            if (!Directory.Exists(libPath))
            {
                Directory.CreateDirectory(libPath);
            }

            String placementPath = libPath + "\\" + "Placements";
            //图片库placement目录不存在，创建一个
            if (!Directory.Exists(placementPath))
            {
                Directory.CreateDirectory(placementPath);
            }

            for (int i = 0; i < il.getImageCount(); i++)
            {
                Texture tex = il.getTex(i);
                String imageFileName = Util.formatImageName(i);
                // A missing texture still produces a 1×1 bitmap and a 0,0 placement file, so every
                // index up to getImageCount() - 1 has a matching pair of files.
                if (tex == null)
                {
                    //空图片
                    Bitmap bitmap = new Bitmap(1, 1,PixelFormat.Format32bppRgb);
                    //写图片
                    String outFName = libPath + "\\" + imageFileName + ".bmp";
                    bitmap.Save(outFName);
                    bitmap.Dispose();
                    //写坐标
                    StreamWriter writer = File.CreateText(placementPath + "\\" + imageFileName + ".txt");
                    // A placement file holds two lines: the X offset, then the Y offset.
                    writer.WriteLine(0);
                    writer.WriteLine(0);
                    writer.Close();
                }
                else
                {
                    ImageInfo ii = il.getImageInfo(i);
                    int width = ii.getWidth();
                    int height = ii.getHeight();

                    byte[] rgbs = tex.getRGBs();

                    // The bitmap size comes from ImageInfo, not from the texture. The bytes from
                    // getRGBs are written as raw Format24bppRgb memory, which stores blue, green,
                    // red for each pixel.
                    Bitmap texBitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
                    System.Drawing.Rectangle rect = new System.Drawing.Rectangle(0, 0, texBitmap.Width, texBitmap.Height);
                    System.Drawing.Imaging.BitmapData bmpData = texBitmap.LockBits(rect,
                    System.Drawing.Imaging.ImageLockMode.ReadWrite, texBitmap.PixelFormat);
                    IntPtr ptr = bmpData.Scan0;
                    // rgbs is copied as one block starting at the first row. The copy is capped at
                    // the locked buffer size; a shorter array leaves the remaining pixels
                    // untouched. At 24 bits per pixel each row is padded to a multiple of 4 bytes.
                    int copyLength = Math.Min(rgbs.Length, Math.Abs(bmpData.Stride) * bmpData.Height);
                    Marshal.Copy(rgbs, 0, ptr, copyLength);
                    texBitmap.UnlockBits(bmpData);

                    //写图片
                    string outFName = libPath + "\\" + imageFileName + ".bmp";
                    texBitmap.Save(outFName);

                    texBitmap.Dispose();

                    //写坐标
                    StreamWriter writer = File.CreateText(placementPath + "\\" + imageFileName + ".txt");
                    writer.WriteLine(ii.getOffsetX());
                    writer.WriteLine(ii.getOffsetY());
                    writer.Close();
                }
            }
        }
        /**
         * 预处理图片文件
         */
        public static void WipeBlackImage(String inPath, String outPath, String name)
        {
            // Reads inPath, makes pure black (0,0,0) transparent, and writes outPath\name.png. The
            // input stream stays open until after the PNG is saved.
            System.IO.FileStream file;
            file = System.IO.File.Open(inPath, System.IO.FileMode.Open);
            // The Bitmap copy of the clone is what GeneralConvert reads and then hands back as a
            // new bitmap.
            System.Drawing.Bitmap converted = GeneralConvert(new System.Drawing.Bitmap(
               System.Drawing.Image.FromStream(file).Clone() as System.Drawing.Image), Color.Black);

        
            converted.Save(outPath + "\\" + name + ".png");
            converted.Dispose();
            file.Close();
        }

        public static void deleteTemp(string dir, string ilName)
        {
            // This is the same tempImage folder exportOneImage fills with intermediate BMPs.
            // Deletion is recursive, and any failure is shown in a message box instead of being
            // thrown.
            string tempPath = dir + "\\" + ilName + @"\tempImage";

            try
            {

                if (Directory.Exists(tempPath))
                {
                    Directory.Delete(tempPath, true);
                }
                
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show("e==="+e.Message);
            }

        }

        /**
        * 导出单个图片
        */
        public static void exportOneImage(String dir, String ilName, ImageLibrary il, int i, bool? isImageMis,bool? isDelEmpty)
        {
            if (il == null)
                return;
            // An out-of-range index returns without creating any folder or file.
            if (i < 0 || i > il.getImageCount())
                return;

            String libPath = dir + "\\" + ilName;
            //图片库目录不存在，创建一个
            if (!Directory.Exists(libPath))
            {
                Directory.CreateDirectory(libPath);
            }

            String placementPath = libPath + "\\" + "Placements";
            //图片库placement目录不存在，创建一个
            if (!Directory.Exists(placementPath))
            {
                Directory.CreateDirectory(placementPath);
            }

            // Each texture is first saved here as a BMP, then read back and converted to the final
            // PNG in libPath.
            string tempPath = libPath + @"\tempImage";
            if (!Directory.Exists(tempPath))
            {
                Directory.CreateDirectory(tempPath);
            }

            Texture tex = il.getTex(i);

            String imageFileName = Util.formatImageName(i);
          
            if (tex == null)
            {
                // When isDelEmpty is true, a missing texture yields neither a PNG nor a placement
                // file. A null value counts as false.
                if(isDelEmpty==true)
                {
                    return;
                }
                //空图片
               Bitmap bitmap = new Bitmap(1, 1, PixelFormat.Format24bppRgb);
                //写图片
                string tempFile = tempPath + "\\" + imageFileName + ".bmp";
                bitmap.Save(tempFile);
                bitmap.Dispose();

                System.IO.FileStream file;
                file = System.IO.File.Open(tempFile, System.IO.FileMode.Open);
                System.Drawing.Bitmap converted = GeneralConvert(new System.Drawing.Bitmap(
                    System.Drawing.Image.FromStream(file).Clone() as System.Drawing.Image), Color.Black);

                converted.Save(libPath + "\\" + imageFileName + ".png");
                converted.Dispose();

                file.Close();

                //写坐标
                StreamWriter writer = File.CreateText(placementPath + "\\" + imageFileName + ".txt");
                writer.WriteLine(0);
                writer.WriteLine(0);
                writer.Close();
            }
            else
            {

                ImageInfo ii = il.getImageInfo(i);
                int width = ii.getWidth();
                int height = ii.getHeight();

                byte[] rgbs = tex.getRGBs();

                // Only buffers shorter than 20 bytes are checked. If such a buffer is all zero,
                // nothing is written, not even a placement file. Longer all-zero buffers are still
                // exported.
                if(rgbs.Length<20)
                {
                    //如果整张图都是透明
                    if (!rgbs.Any(x => x != 0))
                    {
                        return;
                    }
                }
                

                Bitmap texBitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
                System.Drawing.Rectangle rect = new System.Drawing.Rectangle(0, 0, texBitmap.Width, texBitmap.Height);
                System.Drawing.Imaging.BitmapData bmpData = texBitmap.LockBits(rect,
                System.Drawing.Imaging.ImageLockMode.ReadWrite, texBitmap.PixelFormat);
                IntPtr ptr = bmpData.Scan0;
                int copyLength = Math.Min(rgbs.Length, Math.Abs(bmpData.Stride) * bmpData.Height);
                Marshal.Copy(rgbs, 0, ptr, copyLength);
                texBitmap.UnlockBits(bmpData);

                //写图片
                string tempFile = tempPath + "\\" + imageFileName + ".bmp";
                texBitmap.Save(tempFile);

                texBitmap.Dispose();

                System.IO.FileStream file;
                file = System.IO.File.Open(tempFile, System.IO.FileMode.Open);
                // Clone gives an image that does not depend on the stream. file is closed only
                // after the PNG is saved. The decoded image, its clone and the bitmap before
                // GeneralConvert are disposed once converted.
                System.Drawing.Bitmap src;
                using (System.Drawing.Image decoded = System.Drawing.Image.FromStream(file))
                using (System.Drawing.Image clone = decoded.Clone() as System.Drawing.Image)
                using (System.Drawing.Bitmap raw = new System.Drawing.Bitmap(clone))
                {
                    src = GeneralConvert(raw, Color.Black);
                }

                // MagicConvert rewrites alpha for every pixel, so it replaces the alpha
                // GeneralConvert set. A black pixel still ends with alpha 0, because its lightness
                // is 0.
                if(isImageMis==true)
                {
                    System.Drawing.Bitmap magicConverted = MagicConvert(src);


                    magicConverted.Save(libPath + "\\" + imageFileName + ".png");
                    magicConverted.Dispose();
                    src.Dispose();
                }
                else
                {
                    src.Save(libPath + "\\" + imageFileName + ".png");
                    src.Dispose();
                }
                

                file.Close();

                //写坐标
                StreamWriter writer = File.CreateText(placementPath + "\\" + imageFileName + ".txt");
                writer.WriteLine(ii.getOffsetX());
                writer.WriteLine(ii.getOffsetY());
                writer.Close();
            }
        }

        //处理通用颜色去黑
        public unsafe static Bitmap GeneralConvert(Bitmap mybm, Color keycolor)
        {
            System.Drawing.Size size = mybm.Size;
            System.Drawing.Imaging.BitmapData bitmapData = mybm.LockBits(new System.Drawing.Rectangle(new System.Drawing.Point(0, 0), size)
                , System.Drawing.Imaging.ImageLockMode.ReadWrite
                , System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            // In Format32bppArgb the stride is width × 4, so this buffer matches the locked buffer
            // byte for byte. Bytes come in B, G, R, A order.
            byte[] pixels = new byte[mybm.Width * mybm.Height * 4];
            System.Runtime.InteropServices.Marshal.Copy(bitmapData.Scan0, pixels, 0, pixels.Length);
            fixed (byte* ptr = &pixels[0])
            {
                for (int i = 0; i < pixels.Length; i += 4)
                {
                    byte blue = ptr[i];
                    byte green = ptr[i + 1];
                    byte red = ptr[i + 2];
                    ptr[i + 3] = ((keycolor.R == red && keycolor.G == green && keycolor.B == blue) ? (byte)0 : ptr[i + 3]);
                }
            }
            mybm.UnlockBits(bitmapData);
            // Bitmap(int, int) creates a Format32bppArgb bitmap, so the array copies straight into
            // the lock below.
            System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(mybm.Width, mybm.Height);

            size = mybm.Size;

            bitmapData = bitmap.LockBits(new System.Drawing.Rectangle(new System.Drawing.Point(0, 0), size)
                , System.Drawing.Imaging.ImageLockMode.ReadWrite
                , System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            System.Runtime.InteropServices.Marshal.Copy(pixels, 0, bitmapData.Scan0, pixels.Length);
            bitmap.UnlockBits(bitmapData);
            return bitmap;
        }




        /// <summary>
        /// Keeps each pixel's colour channels and sets alpha from its HSL lightness, (max + min) /
        /// 2. The lightness is scaled to 0–255, truncated to an int, multiplied by thresholdvalue
        /// and capped at 255. For example, red (255,0,0) gives 0.5 × 255 = 127.5, which truncates
        /// to 127, times 2 is 254. White gives 255 × 2 = 510, capped to 255. Black gives 0, so it
        /// becomes fully transparent.
        /// </summary>
        public unsafe static Bitmap MagicConvert(Bitmap mybm, double thresholdvalue = 2.0)
        {
            System.Drawing.Size size = mybm.Size;
         
            System.Drawing.Imaging.BitmapData bitmapData = mybm.LockBits(new System.Drawing.Rectangle(new System.Drawing.Point(0, 0), size)
                , System.Drawing.Imaging.ImageLockMode.ReadWrite
                , System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            byte[] pixels = new byte[mybm.Width * mybm.Height * 4];
            System.Runtime.InteropServices.Marshal.Copy(bitmapData.Scan0, pixels, 0, pixels.Length);

            fixed (byte* ptr = &pixels[0])
            {
                for (int i = 0; i < pixels.Length; i += 4)
                {
                    byte blue = ptr[i];
                    byte green = ptr[i + 1];
                    byte red = ptr[i + 2];
                    float redLevel = red / 255f;
                    float greenLevel = green / 255f;
                    float blueLevel = blue / 255f;
                    float maxLevel = redLevel;
                    float minLevel = redLevel;
                    if (greenLevel > maxLevel)
                    {
                        maxLevel = greenLevel;
                    }
                    if (blueLevel > maxLevel)
                    {
                        maxLevel = blueLevel;
                    }
                    if (greenLevel < minLevel)
                    {
                        minLevel = greenLevel;
                    }
                    if (blueLevel < minLevel)
                    {
                        minLevel = blueLevel;
                    }
                    // The int cast truncates before the multiply, so at the default of 2.0 the
                    // alpha is always even until it reaches the cap.
                    double alpha = (int)((maxLevel + minLevel) / 2f * 255f) * thresholdvalue;
                    ptr[i + 3] = (byte)((alpha > 255.0) ? 255.0 : alpha);
                }
            }
            mybm.UnlockBits(bitmapData);
            // This uses the same size captured from mybm before the loop, so the lock matches the
            // array length.
            System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(mybm.Width, mybm.Height);
            bitmapData = bitmap.LockBits(new System.Drawing.Rectangle(new System.Drawing.Point(0, 0), size)
                , System.Drawing.Imaging.ImageLockMode.ReadWrite
                , System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            System.Runtime.InteropServices.Marshal.Copy(pixels, 0, bitmapData.Scan0, pixels.Length);
            bitmap.UnlockBits(bitmapData);
            return bitmap;
        }
}

}
